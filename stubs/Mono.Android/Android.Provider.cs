// Stand-in for Mono.Android's Android.Provider.Settings and Android.Database.ContentObserver: the device's settings store and its change notifications.
using Android.App;
using Android.Content;
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
        public const string ActionAirplaneModeSettings = "android.settings.AIRPLANE_MODE_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionInternalStorageSettings = "android.settings.INTERNAL_STORAGE_SETTINGS";
        public const string ActionManageApplicationsSettings = "android.settings.MANAGE_APPLICATIONS_SETTINGS";
        public const string ActionDataRoamingSettings = "android.settings.DATA_ROAMING_SETTINGS";
        public const string ActionAccessibilitySettings = "android.settings.ACCESSIBILITY_SETTINGS";
        public const string ActionDreamSettings = "android.settings.DREAM_SETTINGS";
        public const string ActionInputMethodSettings = "android.settings.INPUT_METHOD_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionSoundSettings = "android.settings.SOUND_SETTINGS";
        public const string ActionSyncSettings = "android.settings.SYNC_SETTINGS";
        public const string ActionBatterySaverSettings = "android.settings.BATTERY_SAVER_SETTINGS";
        public const string ActionDisplaySettings = "android.settings.DISPLAY_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";

        public class SettingNotFoundException : global::System.Exception
        {
            public SettingNotFoundException(string name) : base(name) { }
        }

        internal static int GetInt(string table, string name) =>
            int.TryParse(DeviceState.Setting(table, name), out var value) ? value : throw new SettingNotFoundException(name);

        public sealed class Global
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://settings/global");
            /// <summary>
            /// The resolver argument is ignored and the value comes from DeviceState's "global"
            /// table, where Android reads it through the given ContentResolver.
            /// </summary>
            public static int GetInt(ContentResolver cr, string name) => Settings.GetInt("global", name);
        }

        public sealed class Secure
        {
            public const string AndroidId = "android_id";
            public const string LocationMode = "location_mode";
            public static Uri ContentUri { get; } = Uri.Parse("content://settings/secure");
            public static string GetString(ContentResolver resolver, string name) => DeviceState.Setting("secure", name);
            public static int GetInt(ContentResolver cr, string name) => Settings.GetInt("secure", name);
        }

        public sealed class System
        {
            public const string AccelerometerRotation = "accelerometer_rotation";
            public const string ScreenBrightnessMode = "screen_brightness_mode";
            public const string ScreenBrightness = "screen_brightness";
            public const string ScreenOffTimeout = "screen_off_timeout";
            public static Uri ContentUri { get; } = Uri.Parse("content://settings/system");
            /// <summary>
            /// The context is ignored and DeviceState's flag answers, where Android checks whether
            /// that context's package holds the WRITE_SETTINGS permission.
            /// </summary>
            public static bool CanWrite(Context context) => DeviceState.CanWriteSettings;
            public static int GetInt(ContentResolver cr, string name) => Settings.GetInt("system", name);

            public static bool PutInt(ContentResolver cr, string name, int value)
            {
                if (!DeviceState.CanWriteSettings) throw new global::System.Security.SecurityException("WRITE_SETTINGS not granted");
                DeviceState.PutSetting("system", name, value.ToString());
                return true;
            }
        }
    }
}

namespace Android.Database
{
    public abstract class ContentObserver : Java.Lang.Object
    {
        readonly Handler _handler;

        public ContentObserver(Handler handler) { _handler = handler; }

        public virtual bool DeliverSelfNotifications() => false;
        public virtual void OnChange(bool selfChange) { }
        public virtual void OnChange(bool selfChange, Uri uri) => OnChange(selfChange);

        // With a handler the change arrives on that handler's thread (the main queue), else at once.
        internal void Dispatch(Uri uri)
        {
            if (_handler != null) _handler.Post(() => OnChange(false, uri));
            else OnChange(false, uri);
        }
    }
}
