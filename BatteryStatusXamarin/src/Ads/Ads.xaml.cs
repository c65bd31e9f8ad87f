/*
 * Shows a banner ad or hides itself. On construction the view registers itself as the static
 * Instance and binds to the main view model. In the full version it hides itself; otherwise it
 * asks the IAdsManager dependency service for an ad and, if one is returned, shows it in place of
 * the go-pro placeholder. Other code can later call SetAd or HideAds through Instance.
 */
using System;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Ads
{
    public partial class Ads : ContentView
    {
        /// <summary>
        /// Each new Ads overwrites this, so it refers to the most recently constructed view.
        /// </summary>
        private static Ads _instance;

        public static Ads Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }


        public Ads()
        {
            InitializeComponent();
            _instance = this;
            BindingContext = App.Locator.Main;
            // An exception from the service lookup or ad creation is swallowed, leaving the view
            // as the XAML built it.
            try
            {
                if (App.FullVersion)
                {
                    IsVisible = false;
                }
                else
                {
                    var ad = DependencyService.Get<IAdsManager>().GetAd();
                    // When no ad comes back, adsGoPro stays visible.
                    if (ad != null)
                    {
                        bannerRoot.Children.Add(ad);
                        adsGoPro.IsVisible = false;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void SetAd(AdBanner ad)
        {
            // Clearing first removes any earlier banner, so only the passed ad remains.
            bannerRoot.Children.Clear();
            bannerRoot.Children.Add(ad);
            adsGoPro.IsVisible = false;
        }

        public void HideAds()
        {
            bannerRoot.Children.Clear();
            IsVisible = false;
        }
    }
}
