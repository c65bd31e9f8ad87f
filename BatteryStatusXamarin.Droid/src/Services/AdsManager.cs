/*
 * Picks an ad banner provider in the fixed order Admob, then Amazon. Each LoadAd call advances to
 * the next provider, builds its banner and hands it to Ads.Instance. A failed Amazon load calls
 * LoadAd again, which steps past the end of the list, so nothing further loads. The current banner
 * is static and shared by every instance, while the position in the order is kept per instance.
 */
using System;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.CustomControls;
using Android.Gms.Ads;
using com.amazon.mas.cpt.ads;
using Plugin.CurrentActivity;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.AdsManager))]

namespace BatteryStatusXamarin.Droid.Services
{
	public class AdsManager: IAdsManager
	{
		Activity _activity;
		AdProvider[] _adsOrder = new AdProvider[]{AdProvider.Admob, AdProvider.AmazonAds};
		static AdBanner _currentAdBanner;
		/// <summary>
		/// The value -1 means nothing is loaded yet; the first LoadAd raises it to 0, which is
		/// Admob. It is never reset, so after two calls no provider loads.
		/// </summary>
		int _currentAd = -1;

		public AdsManager ()
		{
		}

		public AdsManager (Activity activity)
		{
			this._activity = activity;
		}

		#region IAdsManager implementation
		public AdBanner GetAd ()
		{
			// Returns null until LoadAd has set a banner; otherwise it builds a fresh banner
			// object for the current provider without reloading any native ad.
			if (_currentAdBanner != null) {
				switch (_currentAdBanner.Provider) {
					case AdProvider.AmazonAds:
						_currentAdBanner = new AdBanner(AdProvider.AmazonAds);
						break;
					case AdProvider.Admob:
						_currentAdBanner = AdmobAd ();
						break;
					default:
						break;
				}
			}
			return _currentAdBanner;
		}

		public void LoadAd ()
		{
			try {
				_currentAd++;
				if (_currentAd < _adsOrder.Length) {
					switch (_adsOrder [_currentAd]) {
					case AdProvider.AmazonAds:
						_currentAdBanner = AmazonAd(_activity);
						if(BatteryStatusXamarin.Ads.Ads.Instance != null)
							BatteryStatusXamarin.Ads.Ads.Instance.SetAd (_currentAdBanner);
						break;
					case AdProvider.Admob:
						_currentAdBanner = AdmobAd ();
						if(BatteryStatusXamarin.Ads.Ads.Instance != null)
							BatteryStatusXamarin.Ads.Ads.Instance.SetAd (_currentAdBanner);
						break;
					default:
						break;
					}
				}
			} catch (Exception ex) {
				// Exceptions are reported through AppInfo and swallowed; by then _currentAd has
				// already advanced.
				new BatteryStatusXamarin.Droid.Services.AppInfo().ExceptionReport(ex, "LoadAd");
			}
		}

		public AdBanner AdmobAd ()
		{
			return new AdBanner (AdProvider.Admob);
		}

		public AdBanner AmazonAd (Activity activity)
		{
			// The listeners are added to the shared Amazon singleton on every call to this method.
			var amso = AmazonMobileAdsImpl.Instance;
			amso.SetCurrentAndroidActivity (activity);

			ApplicationKey key = new ApplicationKey ();
			key.StringValue = "YOUR_AMAZON_APP_KEY";
			amso.SetApplicationKey (key);

			amso.AddAdFailedToLoadListener (AmazonAdFailedToLoad);
			amso.AddAdLoadedListener (AmazonAdLoaded);
			amso.AddAdCollapsedListener (AmazonAdEventHandler);
			amso.AddAdDismissedListener (AmazonAdEventHandler);
			amso.AddAdExpandedListener (AmazonAdEventHandler);
			amso.AddAdResizedListener (AmazonAdResized);

			var placement = new Placement {
				AdFit = AdFit.AD_FIT_TO_SCREEN_WIDTH,
				Dock = Dock.DOCK_BOTTOM,
				HorizontalAlign = HorizontalAlign.HA_CENTER,
			};
			// The floating banner is docked at the bottom, fitted to screen width and centred,
			// then loaded and shown at once. The returned AdBanner only records the provider.
			var ad = amso.CreateFloatingBannerAd (placement);
			amso.LoadAndShowFloatingBannerAd (ad);
			return new AdBanner(AdProvider.AmazonAds);
		}
		#endregion

		void AmazonAdLoaded (Ad args)
		{
		}

		void AmazonAdFailedToLoad (Ad args)
		{
			// A failure moves on to the next provider in the order.
			LoadAd ();
		}

		void AmazonAdEventHandler (Ad args)
		{
		}

		void AmazonAdResized (AdPosition args)
		{
		}

	}
}
