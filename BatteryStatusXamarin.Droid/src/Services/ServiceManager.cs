/*
 * Answers on/off questions about Wi-Fi, mobile data, location, Bluetooth and music playback.
 * Either constructor resolves the location, audio and Wi-Fi system services once from a context
 * and keeps them in fields. The queries then read live state from those managers on each call.
 * Bluetooth instead uses the default adapter, and mobile data is passed to SettingsService with a
 * context the caller supplies.
 */
using Android.App;
using Xamarin.Forms;
using Android.Locations;
using Android.Media;
using BatteryStatusXamarin.Services;
using Android.Net.Wifi;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.ServiceManager))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class ServiceManager : IServiceManager
    {
        private LocationManager _locationManager;
        private AudioManager _audioManager;
        private WifiManager _wifiManager;

        /// <summary>
        /// Relies on Xamarin.Forms.Forms.Context being set; the Context overload below lets code
        /// without Forms, such as a service, build the manager.
        /// </summary>
        public ServiceManager()
        {
            _locationManager = (LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.LocationService);
            _audioManager = (AudioManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.AudioService);
            _wifiManager = (WifiManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.WifiService);
        }

        public ServiceManager(Context context)
        {
            _locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
            _audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
            _wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
        }

        public bool IsWifiEnabled()
        {
            // A missing WifiManager counts as disabled.
            return _wifiManager != null && _wifiManager.IsWifiEnabled;
        }

        /// <summary>
        /// Any state other than 0, such as 1 or an unexpected value, counts as enabled. The
        /// argument context is used, not the one given to the constructor.
        /// </summary>
        public bool IsDataConnectionEnabled(Context context)
        {
            int state = SettingsService.IsMobileDataOn(context);
            if (state == 0) // 0 means "off" 1 means "on".
                return false;

            return true;
        }

        public bool IsLocationEnabled()
        {
            // Location counts as enabled when either the GPS or the network provider is on.
            return _locationManager.IsProviderEnabled(LocationManager.GpsProvider) || _locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
        }

        public bool IsBluetoothEnabled()
        {
            // DefaultAdapter is null on devices without Bluetooth, which is treated as disabled.
            Android.Bluetooth.BluetoothAdapter mBtAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

            if (mBtAdapter == null)
                return false;

            return mBtAdapter.IsEnabled;
        }

        public bool IsMusicPlaying()
        {
            return _audioManager.IsMusicActive;
        }
    }
}
