/*
 * Runs as an unbound, sticky Android service that starts the shared battery receiver and watches
 * system settings. Each start command reuses the receiver held in BroadcastManager, creating it
 * only when that field is empty. The receiver is started with the app's battery object only when
 * Xamarin.Forms has been initialized. The settings observer is static, so it is set up on the
 * first start only.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Widget;

using Xamarin.Forms;

namespace BatteryStatusXamarin.Droid.Services
{
	[Service]
    public class BatteryStatusService : Service
	{
		public override IBinder OnBind(Intent intent)
		{
            // Returning null makes the service start-only; clients cannot bind to it.
            return null;
        }

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (BroadcastManager.BSReceiverInstance == null)
                BroadcastManager.BSReceiverInstance = new BatteryStatusReceiver();
            
            // When Forms is not initialized, for example after the system recreates the service on
            // its own, the receiver starts with null instead of App.Battery.
            BroadcastManager.BSReceiverInstance.Start(Xamarin.Forms.Forms.IsInitialized ? App.Battery : null);
            InitSettingsObserver();
            // Sticky asks the system to recreate the service after it is killed and to call this
            // method again, which is why both steps above guard against repeats.
            return StartCommandResult.Sticky;
        }

        static SettingsContentObserver _settingsObserver;

        /// <summary>
        /// The observer is registered on the first start command only and is never unregistered
        /// here, so repeated starts keep the one observer.
        /// </summary>
        private void InitSettingsObserver()
        {
            if (_settingsObserver != null)
                return;
            // The Handler is bound to the calling thread's looper, so observer callbacks arrive on
            // that thread.
            var observer = _settingsObserver = new SettingsContentObserver(new Handler());
            ContentResolver.RegisterContentObserver(Android.Provider.Settings.System.ContentUri, true, observer);
            ContentResolver.RegisterContentObserver(Android.Provider.Settings.Secure.ContentUri, true, observer);
            // Settings.Global exists from API 17 onward, so older versions watch only System and
            // Secure; the true argument also covers descendant URIs.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                ContentResolver.RegisterContentObserver(Android.Provider.Settings.Global.ContentUri, true, observer);
        }
    }
}
