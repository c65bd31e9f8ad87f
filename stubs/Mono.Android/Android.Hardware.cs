// Stand-in for Mono.Android's device managers: Bluetooth, camera torch, location, audio/media, connectivity, Wi-Fi, NFC, text-to-speech.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Uri = Android.Net.Uri;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        public bool IsEnabled => DeviceState.Setting("global", "bluetooth_on") == "1";
        /// <summary>
        /// Flips the setting at once and returns true, unlike Android, where enabling is
        /// asynchronous and the adapter only reports on once the state change completes.
        /// </summary>
        public bool Enable() { DeviceState.PutSetting("global", "bluetooth_on", "1"); return true; }
        public bool Disable() { DeviceState.PutSetting("global", "bluetooth_on", "0"); return true; }
    }
}

namespace Android.Hardware
{
    public sealed class Camera : Java.Lang.Object
    {
        static Camera _open;
        string _flashMode = Parameters.FlashModeOff;
        bool _previewing;

        Camera() { }

        internal static bool Lit => _open != null && _open._previewing && (_open._flashMode == Parameters.FlashModeTorch || _open._flashMode == Parameters.FlashModeOn);
        internal static void Forget() => _open = null;

        public static Camera Open() => _open != null ? throw new Exception("Fail to connect to camera service") : (_open = new Camera());

        public Parameters GetParameters() => new Parameters { FlashMode = _flashMode };
        public void SetParameters(Parameters @params) => _flashMode = @params.FlashMode;
        public void StartPreview() => _previewing = true;
        public void StopPreview() => _previewing = false;
        public void Release() { if (_open == this) _open = null; }

        public sealed class Parameters : Java.Lang.Object
        {
            public const string FlashModeOff = "off";
            public const string FlashModeOn = "on";
            public const string FlashModeTorch = "torch";
            internal Parameters() { }
            public IList<string> SupportedFlashModes { get; } = new List<string> { FlashModeOff, "auto", FlashModeOn, FlashModeTorch };
            public string FlashMode { get; set; }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object { }

    /// <summary>Providers follow Settings.Secure location_mode: 1 GPS only, 2 network only, 3 both, 0 off.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        internal LocationManager() { }

        public virtual bool IsProviderEnabled(string provider)
        {
            int.TryParse(DeviceState.Setting("secure", "location_mode"), out var mode);
            return provider == GpsProvider ? (mode & 1) != 0 : provider == NetworkProvider && (mode & 2) != 0;
        }

        public virtual IList<string> GetProviders(bool enabledOnly) =>
            new[] { GpsProvider, NetworkProvider }.Where(p => !enabledOnly || IsProviderEnabled(p)).ToList();

        // The stand-in device has had no location fix.
        public virtual Location GetLastKnownLocation(string provider) => null;
    }
}

namespace Android.Media
{
    public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }

    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    /// <summary>The ringer mode lives in Settings.Global mode_ringer, as on the device.</summary>
    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager() { }
        public virtual bool IsMusicActive => DeviceState.MusicActive;
        public virtual RingerMode RingerMode
        {
            get => (RingerMode)int.Parse(DeviceState.Setting("global", "mode_ringer"));
            set => DeviceState.PutSetting("global", "mode_ringer", ((int)value).ToString());
        }
    }

    public static class RingtoneManager
    {
        public static Uri GetDefaultUri(RingtoneType type) => Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : "ringtone"));
    }

    /// <summary>Plays nothing: starting it shows a "[sound]" line naming what would sound.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string _source;

        public MediaPlayer() { }

        public static MediaPlayer Create(Context context, int resid) =>
            new MediaPlayer { _source = Content.Res.ResourceTable.NameOf(resid)?.Name ?? resid.ToString() };

        public static MediaPlayer Create(Context context, Uri uri) => new MediaPlayer { _source = uri.ToString() };

        public virtual bool Looping { get; set; }
        public virtual bool IsPlaying { get; private set; }
        public event EventHandler Prepared;

        public virtual void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => _source = System.IO.Path.GetFileName(fd.Path);
        public virtual void SetSurface(Surface surface) { }
        public virtual void PrepareAsync() => Looper.MainLooper.Enqueue(() => Prepared?.Invoke(this, EventArgs.Empty), 0);

        public virtual void Start()
        {
            IsPlaying = true;
            DeviceState.Show("[sound] " + _source);
        }

        public virtual void Stop() => IsPlaying = false;
        public virtual void Release() => IsPlaying = false;
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public abstract string LastPathSegment { get; }

        sealed class StringUri : Uri
        {
            readonly string _text;
            public StringUri(string text) { _text = text; }
            public override string LastPathSegment
            {
                get
                {
                    var path = _text.Split('?', '#')[0];
                    var schemeEnd = path.IndexOf("://", StringComparison.Ordinal);
                    var segments = (schemeEnd >= 0 ? path.Substring(schemeEnd + 3) : path).Split('/').Skip(schemeEnd >= 0 ? 1 : 0).Where(s => s.Length > 0);
                    return segments.LastOrDefault();
                }
            }
            public override string ToString() => _text;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Bluetooth = 7, Dummy = 8, Ethernet = 9 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type, bool connected) { Type = type; IsConnected = connected; }
        public bool IsConnected { get; }
        public ConnectivityType Type { get; }
        /// <summary>13 is LTE for mobile networks; 0 otherwise.</summary>
        public int Subtype => Type == ConnectivityType.Mobile ? 13 : 0;
    }

    /// <summary>Wi-Fi is connected while wifi_on; mobile data while mobile_data and not airplane mode (Settings.Global).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        internal ConnectivityManager() { }

        static bool Connected(ConnectivityType type) => type == ConnectivityType.Wifi
            ? DeviceState.Setting("global", "wifi_on") == "1"
            : DeviceState.Setting("global", "mobile_data") == "1" && DeviceState.Setting("global", "airplane_mode_on") != "1";

        internal static NetworkInfo Active =>
            Connected(ConnectivityType.Wifi) ? new NetworkInfo(ConnectivityType.Wifi, true)
            : Connected(ConnectivityType.Mobile) ? new NetworkInfo(ConnectivityType.Mobile, true) : null;

        public virtual NetworkInfo ActiveNetworkInfo => Active;
        /// <summary>
        /// Any type gets an answer, and every type other than Wi-Fi follows the mobile rule, so
        /// Ethernet or Bluetooth count as connected whenever mobile data is on, unlike Android,
        /// which returns null for types the device does not support.
        /// </summary>
        public virtual NetworkInfo GetNetworkInfo(ConnectivityType networkType) => new NetworkInfo(networkType, Connected(networkType));
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager() { }
        public virtual bool IsWifiEnabled => DeviceState.Setting("global", "wifi_on") == "1";
        /// <summary>
        /// The change is immediate and always reported as successful, unlike Android, where Wi-Fi
        /// turns on or off asynchronously.
        /// </summary>
        public virtual bool SetWifiEnabled(bool enabled) { DeviceState.PutSetting("global", "wifi_on", enabled ? "1" : "0"); return true; }
    }
}

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        internal NfcAdapter() { }
        public bool IsEnabled => DeviceState.NfcEnabled;
    }

    public sealed class NfcManager : Java.Lang.Object
    {
        internal NfcManager() { }
        public NfcAdapter DefaultAdapter { get; } = new NfcAdapter();
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }

    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>Speaks nothing: each utterance is shown as a "[speech]" line.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        /// <summary>
        /// Initialisation always reports Success through the main queue, unlike Android, which
        /// reports Error when no speech engine can be bound.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener) =>
            Looper.MainLooper.Enqueue(() => listener.OnInit(OperationResult.Success), 0);

        /// <summary>
        /// The queue mode is ignored: Flush drops nothing, unlike Android, where Flush discards
        /// utterances still waiting.
        /// </summary>
        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId) => Say(text);
        public virtual OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params) => Say(text);
        public virtual void Shutdown() { }

        static OperationResult Say(string text)
        {
            DeviceState.Show("[speech] " + text);
            return OperationResult.Success;
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }
    }
}
