/*
 * Turns a shared AdBanner element into an Android view once per renderer. The view is either a
 * blank RelativeLayout whose height is converted to pixels, or an AdMob AdView whose request may
 * carry a last known location. A Provider other than None or Admob leaves Control unset. Any
 * exception during setup is swallowed by the outer catch, so the element can end up with no native
 * control.
 */
using Android.Content;
using Android.Gms.Ads;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using BatteryStatusXamarin.Droid.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Device = Xamarin.Forms.Device;

[assembly: ExportRenderer(typeof(AdBanner), typeof(AdBannerRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    /// <summary>
    /// With no provider, keeps an empty banner-sized gap of 50 dp (90 dp on tablets); with AdMob,
    /// loads a smart banner.
    /// </summary>
    public class AdBannerRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            try
            {
                // Builds the native view only once per renderer.
                if (Control == null)
                {
                    var adBanner = Element as AdBanner;

                    if (adBanner.Provider == AdProvider.None)
                    {
                        global::Android.Widget.RelativeLayout layout = new global::Android.Widget.RelativeLayout(Context);

                        // Density turns dp into pixels: at density 2.0 the phone gap is 50 × 2 =
                        // 100 px and the tablet gap is 180 px.
                        var density = new BatteryStatusXamarin.Droid.Services.Display().Density;

                        int height = 50;
                        if(Device.Idiom == TargetIdiom.Tablet)
                        {
                            height = 90;
                        }

                        // The width fills the parent, and the cast drops any fraction of a pixel:
                        // 50 × 1.5 = 75, while 90 × 1.33 = 119.7 becomes 119.
                        layout.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(
                            global::Android.Views.ViewGroup.LayoutParams.MatchParent,
                            (int)(height * density));

                        SetNativeControl(layout);
                    }
                    else if(adBanner.Provider == AdProvider.Admob)
                    {
                        Android.Locations.Location location = null;
                        // Location is optional for the ad request; a missing permission or service
                        // is swallowed and the request is sent without it.
                        try
                        {
                            // If the service is missing, manager is null and the call below throws
                            // into the empty catch, so location stays null.
                            Android.Locations.LocationManager manager = Context.GetSystemService(Context.LocationService) as Android.Locations.LocationManager;
                            // Passing true lists only providers that are currently enabled.
                            var colLocation = manager.GetProviders(true);

                            if (colLocation != null && colLocation.Count > 0)
                            {
                                // Takes the first enabled provider that has a last known fix.
                                foreach (var row in colLocation)
                                {
                                    location = manager.GetLastKnownLocation(row);

                                    if (location != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        { }

                        var adView = new AdView(Context);

                        adView.AdSize = AdSize.SmartBanner;
                        adView.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

                        var requestbuilder = new AdRequest.Builder();
                        if (location != null)
                        {
                            requestbuilder.SetLocation(location);
                        }
                        
                        // LoadAd only starts the request, and the view is handed to Forms right
                        // away whether or not an ad has arrived.
                        adView.LoadAd(requestbuilder.Build());

                        SetNativeControl(adView);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
