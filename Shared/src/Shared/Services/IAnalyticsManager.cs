/*
 * Records the current page name and events with category, action and label.
 */
namespace Shared.Services
{
    public interface IAnalyticsManager
    {
        void SetPage(string name);
        void SetEvent(string category, string action, string label);
    }
}
