/*
 * Defines the ad providers and a View-based AdBanner. A banner built with the parameterless
 * constructor keeps Provider at AmazonAds, the enum's zero value.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public enum AdProvider
    {
        AmazonAds,
        Admob,
        None
    }

    public class AdBanner : View
    {
        public AdProvider Provider;

        public AdBanner()
        {
            
        }

        public AdBanner(AdProvider provider)
        {
            Provider = provider;
        }
    }
}
