/*
 * Plays named sounds, the default notification sound or spoken text, and returns sound names and
 * voice text from an index and battery figures.
 */
using Shared.Model;

namespace Shared.Services
{
    public interface IMediaService
    {
        void PlaySound(string name);

        void PlayDefaultNotificationSound();

        void PlayVoice(string text);

        string GetSoundName(int index);

        string GetTextForVoice(int index, NotificationType notificationType, int batteryLevel, int batteryDrain, int drainMinutes);
    }
}
