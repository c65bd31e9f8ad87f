/*
 * Shows the status bar notification with an icon and a charging flag, or removes it.
 */
using Shared.Model;

namespace Shared.Services
{
    public interface INotificationService
    {
        void StatusBarNotification(int icon, bool isCharging);
        void RemoveStatusBarNotification();
    }
}
