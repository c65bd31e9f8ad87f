/*
 * Analytics contract: start with two second counts for sleep and charger, stop, then read general
 * graph data.
 */
using BatteryStatusXamarin.Infrastructure.Utils;

namespace BatteryStatusXamarin.Infrastructure.Interfaces
{
    public interface IAnalyticService
    {
        void Start(int sleepSeconds,int chargerSeconds);

        void Stop();

        GraphDataUtil GetGeneralAnalytics();
    }
}
