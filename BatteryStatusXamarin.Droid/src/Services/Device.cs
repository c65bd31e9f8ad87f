/*
 * Exposes device identity and build facts from Android's Build class. It also performs device
 * actions: keeping the screen on, fixing orientation, opening store or web pages, and starting
 * share intents. Activity-level actions cast the Xamarin.Forms context to an Activity, so they
 * require it to be one. Intents started from the application context carry the new-task flag that
 * Android requires outside an activity. Each call reads live system values; nothing is cached.
 */
using BatteryStatusXamarin.Services;
using Xamarin.Forms;
using Android.Provider;
using Android.Gms.Plus;
using Android.Net;
using Android.Content;
using AndroidBuild = Android.OS.Build;
using AndroidVersion = Android.OS.Build.VERSION;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using Android.App;
using AndroidVersionCodes = BatteryStatusXamarin.Services.AndroidVersionCodes;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.Device))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class Device : IDevice
    {
        public AndroidVersionCodes SdkVersion
        {
            get
            {
                // Numeric cast, so the shared enum must use Android's API level numbers, for
                // example 21 for Lollipop.
                return (AndroidVersionCodes)AndroidVersion.SdkInt;
            }
        }

        public bool IsEmulator()
        {
            // A match in any one of these substring and prefix tests counts as an emulator; every
            // test is case-sensitive.
            return AndroidBuild.Product.Contains("vbox") ||
                AndroidBuild.Device.Contains("vbox") ||
                AndroidBuild.Display.Contains("vbox") ||
                AndroidBuild.Fingerprint.Contains("vbox") ||
                AndroidBuild.Hardware.Contains("vbox") ||
                AndroidBuild.Fingerprint.StartsWith("generic") ||
                AndroidBuild.Fingerprint.StartsWith("unknown") ||
                AndroidBuild.Manufacturer.Contains("Genymotion") ||
                AndroidBuild.Manufacturer.Contains("Xamarin") ||
                AndroidBuild.Manufacturer.Contains("VS Emulator");
        }

        public string Manufacturer
        {
            get
            {
                return AndroidBuild.Manufacturer;
            }
        }

        public string Model
        {
            get
            {
                return AndroidBuild.Model;
            }
        }

        public string Board
        {
            get
            {
                return AndroidBuild.Board;
            }
        }

        public string DeviceIndustrial
        {
            get
            {
                return AndroidBuild.Device;
            }
        }

        public string Brand
        {
            get
            {
                return AndroidBuild.Brand;
            }
        }

        public string GetUniqueDeviceId()
        {
            string serial = AndroidBuild.Serial;
            // A blank serial, or the literal "unknown", falls back to the secure Android ID.
            if (string.IsNullOrEmpty(serial) || string.IsNullOrWhiteSpace(serial) || serial == "unknown")
            {
                serial = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }

            return serial;
        }

        public void KeepAwake(bool keep)
        {
            // The cast throws InvalidCastException if the Forms context is not an Activity.
            Activity currentActivity = (Activity)Xamarin.Forms.Forms.Context;

            if (keep)
            {
                // The flag is set on the current activity's window, so it applies only while that
                // window is shown.
                currentActivity.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                currentActivity.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            }
        }

        public void InitializeOrientation()
        {
            Activity currentActivity = (Activity)Xamarin.Forms.Forms.Context;

            // Phones are locked to portrait; every other idiom, tablets included, gets landscape.
            currentActivity.RequestedOrientation = Xamarin.Forms.Device.Idiom == TargetIdiom.Phone ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
        }

        public void OpenMarket(string appPackageName)
        {
            try
            {
                // The market scheme opens the store app; if no app handles that scheme, the catch
                // retries with the store's web page.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackageName));
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                intent.AddFlags((ActivityFlags.NewTask));
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // An exception from this second StartActivity is not caught and reaches the
                // caller.
                Intent intent = new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName));
                intent.AddFlags((ActivityFlags.NewTask));
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        public void OpenWebpage(string address)
        {
            var uri = Android.Net.Uri.Parse (address);
            var intent = new Intent(Intent.ActionView, uri);
            intent.AddFlags((ActivityFlags.NewTask));
            Android.App.Application.Context.StartActivity(intent);
        }

        public void ShareOnGooglePlus(string text, string url)
        {
            Intent shareIntent = new PlusShare.Builder(Xamarin.Forms.Forms.Context)
                           .SetType("text/plain")
                           .SetText(text)
                           .SetContentUrl(Android.Net.Uri.Parse(url))
                           .Intent;

            Xamarin.Forms.Forms.Context.StartActivity(shareIntent);
        }

        public void SendAction(string subject, string text, string package)
        {
            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("text/plain");

            // A blank subject, text or package is left out of the intent rather than sent empty; a
            // package limits delivery to that one app.
            if (!string.IsNullOrWhiteSpace(subject))
                sendIntent.PutExtra(Intent.ExtraSubject, subject);

            if (!string.IsNullOrWhiteSpace(text))
                sendIntent.PutExtra(Intent.ExtraText, text);
            if (!string.IsNullOrWhiteSpace(package))
                sendIntent.SetPackage(package);

            Xamarin.Forms.Forms.Context.StartActivity(sendIntent);
        }

        public string GetLocale()
        {
            // Only the language code is returned, without any country part.
            return Xamarin.Forms.Forms.Context.Resources.Configuration.Locale.Language;
        }
    }
}
