// Stand-in for Mono.Android's Android.Content and Android.Content.PM: Context, Intent, receivers, content resolver, package manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    /// <summary>
    /// Nothing here is copied by reference or counted: properties such as PackageManager and
    /// ContentResolver hand back one shared instance for every context, as stated below each type.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string PowerService = "power";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string AudioService = "audio";
        public const string WifiService = "wifi";
        public const string NfcService = "nfc";
        public const string InputMethodService = "input_method";
        public const string AlarmService = "alarm";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Resources Resources => Resources.Instance;
        public virtual string PackageName => PackageManager.Manifest.Package;
        public virtual Context ApplicationContext => Application.Context;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => DeviceState.RegisterReceiver(this, receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => DeviceState.UnregisterReceiver(receiver);
        public virtual void SendBroadcast(Intent intent) => DeviceState.SendBroadcast(intent);
        public virtual ComponentName StartService(Intent service) => DeviceState.StartService(service);
        public virtual void StartActivity(Intent intent) => DeviceState.StartActivity(intent);
        public virtual Java.Lang.Object GetSystemService(string name) => DeviceState.GetSystemService(name);
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public enum IntentUriType { None = 0, Scheme = 1 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionPowerConnected = "android.intent.action.ACTION_POWER_CONNECTED";
        public const string ActionPowerDisconnected = "android.intent.action.ACTION_POWER_DISCONNECTED";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPowerUsageSummary = "android.intent.action.POWER_USAGE_SUMMARY";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) { Target = type; }

        internal Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Target = other.Target; ClassName = other.ClassName;
            MimeType = other.MimeType; Package = other.Package; Flags = other.Flags;
            if (other._extras != null) PutExtras(other._extras);
        }

        public virtual string Action { get; private set; }
        public virtual Uri Data { get; private set; }
        public virtual ActivityFlags Flags { get; private set; }
        internal System.Type Target { get; private set; }
        internal string ClassName { get; private set; }
        internal string MimeType { get; private set; }
        internal string Package { get; private set; }

        public virtual Bundle Extras => _extras;

        public virtual int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.Get(name, defaultValue);
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.Get(name, defaultValue);
        public virtual string GetStringExtra(string name) => _extras?.GetString(name);
        internal T GetExtra<T>(string name) => _extras == null ? default(T) : _extras.Get(name, default(T));

        public virtual Intent PutExtra(string name, int value) => Put(name, value);
        public virtual Intent PutExtra(string name, bool value) => Put(name, value);
        public virtual Intent PutExtra(string name, string value) => Put(name, value);
        internal Intent Put(string name, object value) { (_extras = _extras ?? new Bundle()).Values[name] = value; return this; }

        public virtual Intent PutExtras(Bundle extras)
        {
            foreach (var p in extras.Values) Put(p.Key, p.Value);
            return this;
        }

        public virtual void RemoveExtra(string name) => _extras?.Values.Remove(name);

        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent SetType(string type) { MimeType = type; return this; }
        public virtual Intent SetPackage(string packageName) { Package = packageName; return this; }
        public virtual Intent SetClassName(string packageName, string className) { Package = packageName; ClassName = className; return this; }
        public virtual Intent SetAction(string action) { Action = action; return this; }
        public virtual Intent SetData(Uri data) { Data = data; return this; }

        public virtual string ToUri(IntentUriType flags)
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("action=" + Action);
            if (Target != null) parts.Add("component=" + Target.FullName);
            if (_extras != null)
                parts.AddRange(_extras.Values.Select(p => (p.Value is int ? "i." : p.Value is bool ? "B." : "S.") + p.Key + "=" + p.Value));
            return (Data != null ? Data + "#" : "intent:#") + "Intent;" + string.Concat(parts.Select(p => p + ";")) + "end";
        }

        internal bool FilterEquals(Intent other) =>
            Action == other.Action && Data?.ToString() == other.Data?.ToString() && Target == other.Target
            && ClassName == other.ClassName && MimeType == other.MimeType && Package == other.Package;

        public override string ToString()
        {
            // Prints the bare action, data, type and extras, unlike Android's Intent.toString,
            // which wraps its fields as "Intent { act=... dat=... }".
            var s = string.IsNullOrEmpty(Action) ? ClassName ?? Target?.Name ?? "(no action)" : Action;
            if (Data != null) s += " " + Data;
            if (MimeType != null) s += " type=" + MimeType;
            if (Package != null && ClassName == null) s += " package=" + Package;
            if (_extras != null && _extras.Values.Count > 0) s += " {" + _extras + "}";
            return s;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Enabled { get; set; }
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The context argument is ignored and no package is kept, so ToString gives only the class
        /// name, unlike Android, which stores the package too and prints
        /// "ComponentInfo{package/class}".
        /// </summary>
        public ComponentName(Context pkg, string cls) { ClassName = cls; }
        internal ComponentName(System.Type type) { ClassName = type.FullName; }
        public string ClassName { get; }
        public override string ToString() => ClassName;
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        ContentResolver() { }

        /// <summary>
        /// A plain in-memory flag that starts true, unlike Android, where setting master sync needs
        /// the WRITE_SYNC_SETTINGS permission and is stored by the system.
        /// </summary>
        public static bool MasterSyncAutomatically { get; set; } = true;

        public void RegisterContentObserver(Uri uri, bool notifyForDescendants, ContentObserver observer) =>
            DeviceState.RegisterContentObserver(uri, notifyForDescendants, observer);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object { }

    /// <summary>Answers from the app's AndroidManifest.xml copied beside the binaries.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        PackageManager() { }

        internal static (string Package, int VersionCode, string VersionName) Manifest => _manifest ?? (_manifest = ReadManifest()).Value;
        static (string, int, string)? _manifest;

        static (string, int, string) ReadManifest()
        {
            var path = new[] { "AndroidManifest.xml", "Properties/AndroidManifest.xml" }
                .Select(p => System.IO.Path.Combine(AppContext.BaseDirectory, p)).FirstOrDefault(System.IO.File.Exists);
            // Without a manifest file the package name is the resource class namespace in lower
            // case, with version code 0 and a null version name, rather than the installed
            // package's values.
            if (path == null)
                return (ResourceTable.ResourceClass?.Namespace?.ToLowerInvariant(), 0, null);
            var root = System.Xml.Linq.XDocument.Load(path).Root;
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            int.TryParse((string)root.Attribute(android + "versionCode"), out var code);
            return ((string)root.Attribute("package"), code, (string)root.Attribute(android + "versionName"));
        }

        /// <summary>
        /// Both arguments are ignored and manifest values come back for any name, unlike Android,
        /// which throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { VersionCode = Manifest.VersionCode, VersionName = Manifest.VersionName };

        // The stand-in device shows every intent it is given, so each one resolves.
        public virtual ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags) => new ResolveInfo();
    }
}
