/*
 * Ad service contract whose GetAd returns an AdBanner view.
 */
namespace BatteryStatusXamarin.Services {
    public interface IAdsManager {
        BatteryStatusXamarin.CustomControls.AdBanner GetAd();
    }
}
