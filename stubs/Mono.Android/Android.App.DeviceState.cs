// The stand-in device behind Mono.Android (no Android type of that name exists): its state, and the host/test side that plays the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Appwidget;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.Nfc;
using Android.OS;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace Android.App
{
    /// <summary>
    /// The device: battery, settings, radios, screen, receivers, services, activities, notifications, widgets and alarms.
    /// Host/test API: SetBattery, PutSetting, RunUntilIdle, Launch, Home, Swipe, Boot, AddWidget/RemoveWidget, FireDueAlarms, Shown/ShownIntents/Notifications/Widgets/Alarms/RunningServices, Reset.
    /// </summary>
    public static class DeviceState
    {
        static readonly object Sync = new object();

        // ---------- battery ----------
        public static int BatteryLevel { get; private set; }
        public static int BatteryScale { get; private set; }
        /// <summary>0 battery, 1 AC, 2 USB, 4 wireless.</summary>
        public static int BatteryPlugged { get; private set; }
        /// <summary>1 unknown, 2 charging, 3 discharging, 4 not charging, 5 full.</summary>
        public static int BatteryStatus { get; private set; }
        public static int BatteryHealth { get; private set; }
        /// <summary>Millivolts.</summary>
        public static int BatteryVoltage { get; private set; }
        /// <summary>Tenths of a degree Celsius.</summary>
        public static int BatteryTemperature { get; private set; }

        /// <summary>Changes the battery and broadcasts it as the device does: power (dis)connected on a plug change, then BATTERY_CHANGED.</summary>
        public static void SetBattery(int? level = null, int? plugged = null, int? status = null, int? health = null,
            int? voltage = null, int? temperature = null, int? scale = null)
        {
            var wasPlugged = BatteryPlugged;
            BatteryLevel = level ?? BatteryLevel; BatteryPlugged = plugged ?? BatteryPlugged; BatteryStatus = status ?? BatteryStatus;
            BatteryHealth = health ?? BatteryHealth; BatteryVoltage = voltage ?? BatteryVoltage;
            BatteryTemperature = temperature ?? BatteryTemperature; BatteryScale = scale ?? BatteryScale;
            if (wasPlugged == 0 && BatteryPlugged != 0) SendBroadcast(new Intent(Intent.ActionPowerConnected));
            if (wasPlugged != 0 && BatteryPlugged == 0) SendBroadcast(new Intent(Intent.ActionPowerDisconnected));
            SendBroadcast(BatteryIntent());
        }

        static Intent BatteryIntent() => new Intent(Intent.ActionBatteryChanged).Put("level", BatteryLevel).Put("scale", BatteryScale)
            .Put("plugged", BatteryPlugged).Put("status", BatteryStatus).Put("health", BatteryHealth).Put("voltage", BatteryVoltage)
            .Put("temperature", BatteryTemperature).Put("technology", "Li-ion").Put("present", true);

        // ---------- plain device state ----------
        public static bool ScreenOn { get; set; }
        public static bool MusicActive { get; set; }
        public static bool NfcEnabled { get; set; }
        /// <summary>Whether the user granted "modify system settings" (Settings.System.CanWrite).</summary>
        public static bool CanWriteSettings { get; set; }
        /// <summary>Torch is lit while an opened camera previews with flash mode torch or on.</summary>
        public static bool TorchOn => Hardware.Camera.Lit;

        internal static DisplayMetrics Metrics { get; private set; }
        internal static Configuration Configuration { get; private set; }

        internal static void Rotate(Content.PM.ScreenOrientation requested)
        {
            var landscape = requested == Content.PM.ScreenOrientation.Landscape;
            if (landscape == (Configuration.Orientation == Orientation.Landscape) || requested == Content.PM.ScreenOrientation.Unspecified) return;
            Configuration.Orientation = landscape ? Orientation.Landscape : Orientation.Portrait;
            (Configuration.ScreenWidthDp, Configuration.ScreenHeightDp) = (Configuration.ScreenHeightDp, Configuration.ScreenWidthDp);
            (Metrics.WidthPixels, Metrics.HeightPixels) = (Metrics.HeightPixels, Metrics.WidthPixels);
        }

        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (Sync)
            {
                if (!Services.TryGetValue(name, out var service))
                    Services[name] = service =
                        name == Context.PowerService ? new PowerManager() :
                        name == Context.LocationService ? new LocationManager() :
                        name == Context.ConnectivityService ? new ConnectivityManager() :
                        name == Context.NotificationService ? new NotificationManager() :
                        name == Context.AudioService ? new AudioManager() :
                        name == Context.WifiService ? new WifiManager() :
                        name == Context.NfcService ? new NfcManager() :
                        name == Context.InputMethodService ? new InputMethodManager() :
                        name == Context.AlarmService ? (Java.Lang.Object)new AlarmManager() : null;
                return service;
            }
        }

        // ---------- settings (Settings.System/Secure/Global) and content observers ----------
        static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        static readonly List<(string Uri, bool Descendants, ContentObserver Observer)> Observers = new List<(string, bool, ContentObserver)>();

        internal static string Setting(string table, string name) { lock (Sync) return Settings.TryGetValue(table + "/" + name, out var v) ? v : null; }

        /// <summary>A setting changes (as from the device's own settings screens): its observers are notified.</summary>
        public static void PutSetting(string table, string name, string value)
        {
            List<ContentObserver> notify;
            var uri = "content://settings/" + table + "/" + name;
            lock (Sync)
            {
                Settings[table + "/" + name] = value;
                notify = Observers.Where(o => o.Uri == uri || o.Descendants && uri.StartsWith(o.Uri + "/") || o.Uri.StartsWith(uri + "/"))
                    .Select(o => o.Observer).ToList();
            }
            foreach (var o in notify) o.Dispatch(Uri.Parse(uri));
            if (table == "global" && (name == "wifi_on" || name == "mobile_data" || name == "airplane_mode_on"))
                SendBroadcast(ConnectivityIntent());
        }

        internal static void RegisterContentObserver(Uri uri, bool descendants, ContentObserver observer)
        {
            lock (Sync) Observers.Add((uri.ToString(), descendants, observer));
        }

        static Intent ConnectivityIntent()
        {
            var active = ConnectivityManager.Active;
            var intent = new Intent(ConnectivityManager.ConnectivityAction).Put("noConnectivity", active == null);
            return active == null ? intent : intent.Put("networkType", (int)active.Type);
        }

        // ---------- broadcasts ----------
        static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();

        static Intent Sticky(string action) =>
            action == Intent.ActionBatteryChanged ? BatteryIntent() : action == ConnectivityManager.ConnectivityAction ? ConnectivityIntent() : null;

        internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            var sticky = filter.Actions.Select(Sticky).FirstOrDefault(i => i != null);
            if (receiver != null)
            {
                lock (Sync) Receivers.Add((context, receiver, filter));
                if (sticky != null) Looper.MainLooper.Enqueue(() => receiver.OnReceive(context, sticky), 0);
            }
            return sticky;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Sync)
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>Delivered on the main queue: an explicit intent to the class it names, else to the registered and manifest receivers of its action.</summary>
        internal static void SendBroadcast(Intent intent) => Looper.MainLooper.Enqueue(() =>
        {
            if (intent.Target != null)
            {
                ((BroadcastReceiver)Create(intent.Target)).OnReceive(Application.Context, intent);
                return;
            }
            List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> registered;
            lock (Sync) registered = Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
            foreach (var r in registered) r.Receiver.OnReceive(r.Context, intent);
            foreach (var type in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.IsDefined(typeof(BroadcastReceiverAttribute), false)
                         && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                ((BroadcastReceiver)Create(type)).OnReceive(Application.Context, intent);
        }, 0);

        static Type[] _appTypes = new Type[0];
        static int _assemblyCount;

        // The app's components as its manifest would list them: concrete classes of the loaded assemblies.
        static IEnumerable<Type> AppTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != _assemblyCount)
            {
                _appTypes = assemblies.Where(a => !a.IsDynamic && a != typeof(DeviceState).Assembly)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .Where(t => t.IsClass && !t.IsAbstract).ToArray();
                _assemblyCount = assemblies.Length;
            }
            return _appTypes;
        }

        static object Create(Type type) => Activator.CreateInstance(type, true);

        // ---------- services ----------
        static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        static int _startId;

        internal static ComponentName StartService(Intent intent)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                if (!Running.TryGetValue(intent.Target, out var service))
                {
                    Running[intent.Target] = service = (Service)Create(intent.Target);
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++_startId);
            }, 0);
            return new ComponentName(intent.Target);
        }

        internal static void StopService(Type type)
        {
            if (Running.TryGetValue(type, out var service) && Running.Remove(type)) service.OnDestroy();
        }

        /// <summary>The app's services that are running.</summary>
        public static IReadOnlyList<Type> RunningServices => Running.Keys.ToList();

        /// <summary>The device has restarted, as the app's background part sees it: its services no longer run and its alarms are gone; BOOT_COMPLETED goes to the receivers that declare it.</summary>
        public static void Boot()
        {
            foreach (var type in Running.Keys.ToList()) StopService(type);
            lock (Sync) AlarmList.Clear();
            SendBroadcast(new Intent(Intent.ActionBootCompleted));
        }

        // ---------- activities ----------
        static readonly List<Activity> Stack = new List<Activity>();

        /// <summary>The activity on top of the stack.</summary>
        public static Activity Foreground => Stack.LastOrDefault();

        /// <summary>Starts an app activity as the launcher does: brings it back when it is on top, else creates it (OnCreate, OnStart, OnResume).</summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            Activity started = null;
            Looper.MainLooper.OnMainThread(() => started = Start(intent ?? new Intent(Application.Context, activityType), true));
            return started;
        }

        /// <summary>The user leaves the app (home button): the top activity is paused and stopped.</summary>
        public static void Home() => Looper.MainLooper.OnMainThread(() =>
        {
            var top = Foreground;
            if (top?.LifecycleState == Activity.State.Resumed) top.Pause();
            if (top?.LifecycleState == Activity.State.Paused) top.Stop();
        });

        /// <summary>The user drags a finger across the screen (pixels) in the given time: down, move and up go to the activity on top.</summary>
        public static void Swipe(float fromX, float fromY, float toX, float toY, long millis = 100) => Looper.MainLooper.OnMainThread(() =>
        {
            var start = Looper.UptimeMillis;
            foreach (var (action, part) in new[] { (Views.MotionEventActions.Down, 0f), (Views.MotionEventActions.Move, 0.5f), (Views.MotionEventActions.Up, 1f) })
                Foreground?.DispatchTouchEvent(new Views.MotionEvent(action, fromX + (toX - fromX) * part, fromY + (toY - fromY) * part, start + (long)(millis * part)));
        });

        static Activity Start(Intent intent, bool launcher)
        {
            var top = Foreground;
            if (top != null && top.GetType() == intent.Target && (launcher || (intent.Flags & (ActivityFlags.SingleTop | ActivityFlags.ClearTop)) != 0))
            {
                if (!launcher)
                {
                    if (top.LifecycleState == Activity.State.Resumed) top.Pause();
                    top.NewIntent(intent);
                }
                if (top.LifecycleState == Activity.State.Stopped) top.Start();
                if (top.LifecycleState != Activity.State.Resumed) top.Resume();
                return top;
            }
            var activity = (Activity)Create(intent.Target);
            activity.Intent = intent;
            if (top?.LifecycleState == Activity.State.Resumed) top.Pause();
            Stack.Add(activity);
            activity.Create();
            activity.Start();
            activity.Resume();
            if (top != null && top.LifecycleState == Activity.State.Paused) top.Stop();
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            if (activity.LifecycleState == Activity.State.Resumed) activity.Pause();
            if (activity.LifecycleState == Activity.State.Paused || activity.LifecycleState == Activity.State.Started) activity.Stop();
            activity.Destroy();
            var wasTop = Foreground == activity;
            Stack.Remove(activity);
            var top = Foreground;
            if (wasTop && top != null && top.LifecycleState == Activity.State.Stopped) { top.Start(); top.Resume(); }
        }

        /// <summary>An app activity is started; anything else (settings screens, web pages, shares, the store) is shown as a line.</summary>
        internal static void StartActivity(Intent intent)
        {
            if (intent.Target != null && typeof(Activity).IsAssignableFrom(intent.Target))
                Looper.MainLooper.Enqueue(() => Start(intent, false), 0);
            else
            {
                lock (Sync) ShownIntentList.Add(intent);
                Show("[shown] " + intent);
            }
        }

        // ---------- what the device shows ----------
        static readonly List<string> ShownList = new List<string>();
        static readonly List<Intent> ShownIntentList = new List<Intent>();
        static readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();

        /// <summary>Every line the device showed (notifications, widgets, dialogs, alerts, opened screens, sounds, speech).</summary>
        public static IReadOnlyList<string> Shown { get { lock (Sync) return ShownList.ToList(); } }
        /// <summary>Intents shown because no app activity handles them (settings screens, web pages, shares).</summary>
        public static IReadOnlyList<Intent> ShownIntents { get { lock (Sync) return ShownIntentList.ToList(); } }
        /// <summary>Notifications on the status bar, by id.</summary>
        public static IReadOnlyDictionary<int, Notification> Notifications { get { lock (Sync) return new Dictionary<int, Notification>(Posted); } }

        /// <summary>Prints one line of what the device shows and keeps it.</summary>
        public static void Show(string line)
        {
            lock (Sync) ShownList.Add(line);
            Console.WriteLine(line);
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (Sync) Posted[id] = notification;
            Show("[notification " + id + "] " + notification);
        }

        internal static void CancelNotification(int id)
        {
            bool removed;
            lock (Sync) removed = Posted.Remove(id);
            if (removed) Show("[notification " + id + "] removed");
        }

        // ---------- home-screen widgets ----------
        static readonly List<Widget> WidgetList = new List<Widget>();
        static int _widgetId;

        public static IReadOnlyList<Widget> Widgets { get { lock (Sync) return WidgetList.ToList(); } }

        /// <summary>A widget the user placed on the home screen.</summary>
        public sealed class Widget
        {
            RemoteViewsService.IRemoteViewsFactory _factory;
            Intent _adapter;
            internal Widget(int id, Type provider) { Id = id; Provider = provider; }

            public int Id { get; }
            public Type Provider { get; }
            internal string ProviderName => Provider.GetCustomAttribute<Runtime.RegisterAttribute>()?.Name ?? Provider.FullName;
            public RemoteViews Views { get; private set; }
            /// <summary>The rows of its collection view (RemoteViewsService), when it has one.</summary>
            public IReadOnlyList<RemoteViews> Cells { get; private set; } = new RemoteViews[0];

            internal void Update(RemoteViews views)
            {
                Views = views;
                Render();
            }

            internal void DataChanged(int viewId)
            {
                if (Views?.Get(viewId, "adapter") != null) Render();
            }

            // The launcher binds the collection's RemoteViewsService once and asks its factory for the rows on each change.
            void Render()
            {
                var adapter = Views.Values.FirstOrDefault(v => v.Key.Key == "adapter").Value as Intent;
                if (adapter == null || _adapter == null || !adapter.FilterEquals(_adapter))
                {
                    _adapter = adapter;
                    _factory = null;
                    Cells = new RemoteViews[0];
                }
                if (adapter != null)
                {
                    if (_factory == null)
                    {
                        var service = (RemoteViewsService)Create(adapter.Target);
                        service.OnCreate();
                        _factory = service.OnGetViewFactory(adapter);
                        _factory.OnCreate();
                    }
                    _factory.OnDataSetChanged();
                    Cells = Enumerable.Range(0, _factory.Count).Select(_factory.GetViewAt).ToList();
                }
                Show("[widget " + Id + "] " + Provider.Name + ": " + Views + string.Concat(Cells.Select(c => " [" + c + "]")));
            }

            /// <summary>Taps the view that has a click PendingIntent.</summary>
            public void Click(int viewId) => ((PendingIntent)Views.Get(viewId, "click")).Send();

            /// <summary>Taps a row of the collection: its fill-in intent completes the collection's template PendingIntent.</summary>
            public void ClickCell(int position)
            {
                var template = (PendingIntent)Views.Values.First(v => v.Key.Key == "template").Value;
                template.Send((Intent)Cells[position].Values.First(v => v.Key.Key == "fillIn").Value);
            }
        }

        /// <summary>Places a widget of the provider: ENABLED for the first of its kind, UPDATE, then its configure activity when its provider XML names one.</summary>
        public static Widget AddWidget(Type provider)
        {
            Widget widget;
            bool first;
            lock (Sync)
            {
                first = WidgetList.All(w => w.Provider != provider);
                WidgetList.Add(widget = new Widget(++_widgetId, provider));
            }
            if (first) SendBroadcast(new Intent(Application.Context, provider).SetAction(AppWidgetManager.ActionAppwidgetEnabled));
            var update = new Intent(Application.Context, provider).SetAction(AppWidgetManager.ActionAppwidgetUpdate).Put("appWidgetIds", new[] { widget.Id });
            SendBroadcast(update);
            var xml = provider.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == "android.appwidget.provider")?.Resource;
            var configure = xml == null ? null : (string)ResourceTable.LoadXml("xml", xml.Substring(xml.IndexOf('/') + 1))
                .Attribute((System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android" + "configure");
            var activity = configure == null ? null : AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.Name == configure.Substring(configure.LastIndexOf('.') + 1));
            if (activity != null)
                StartActivity(new Intent(Application.Context, activity).SetAction(AppWidgetManager.ActionAppwidgetConfigure).Put("appWidgetId", widget.Id));
            return widget;
        }

        /// <summary>Removes a widget: DELETED, and DISABLED when it was the last of its provider.</summary>
        public static void RemoveWidget(int id)
        {
            Widget widget;
            bool last;
            lock (Sync)
            {
                widget = WidgetList.First(w => w.Id == id);
                WidgetList.Remove(widget);
                last = WidgetList.All(w => w.Provider != widget.Provider);
            }
            SendBroadcast(new Intent(Application.Context, widget.Provider).SetAction(AppWidgetManager.ActionAppwidgetDeleted).Put("appWidgetId", id));
            if (last) SendBroadcast(new Intent(Application.Context, widget.Provider).SetAction(AppWidgetManager.ActionAppwidgetDisabled));
        }

        internal static IEnumerable<Widget> WidgetsOf(string providerName) => Widgets.Where(w => w.ProviderName == providerName);
        internal static Widget WidgetById(int id) => Widgets.FirstOrDefault(w => w.Id == id);

        // ---------- alarms ----------
        static readonly List<Alarm> AlarmList = new List<Alarm>();

        public static IReadOnlyList<Alarm> Alarms { get { lock (Sync) return AlarmList.ToList(); } }

        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
            { Type = type; TriggerAtMillis = triggerAtMillis; IntervalMillis = intervalMillis; Operation = operation; }

            public AlarmType Type { get; }
            /// <summary>Epoch milliseconds (UTC) for the RTC types, milliseconds since start for the elapsed types.</summary>
            public long TriggerAtMillis { get; internal set; }
            public long IntervalMillis { get; }
            public PendingIntent Operation { get; }

            internal bool Rtc => Type == AlarmType.Rtc || Type == AlarmType.RtcWakeup;

            public override string ToString() =>
                Type + " at " + (Rtc ? DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm") : TriggerAtMillis + " ms")
                + (IntervalMillis > 0 ? " every " + TimeSpan.FromMilliseconds(IntervalMillis) : "") + ": " + Operation;
        }

        internal static void SetAlarm(Alarm alarm)
        {
            lock (Sync)
            {
                AlarmList.RemoveAll(a => a.Operation == alarm.Operation);
                AlarmList.Add(alarm);
            }
            Show("[alarm] set " + alarm);
        }

        internal static void CancelAlarm(PendingIntent operation)
        {
            int removed;
            lock (Sync) removed = AlarmList.RemoveAll(a => a.Operation == operation);
            if (removed > 0) Show("[alarm] cancelled " + operation);
        }

        /// <summary>Fires every alarm due at <paramref name="now"/> (default: the clock); repeating ones move to their next time. Returns how many fired.</summary>
        public static int FireDueAlarms(DateTime? now = null)
        {
            var rtcNow = new DateTimeOffset((now ?? DateTime.Now).ToUniversalTime()).ToUnixTimeMilliseconds();
            var due = Alarms.Where(a => a.TriggerAtMillis <= (a.Rtc ? rtcNow : Looper.UptimeMillis)).ToList();
            foreach (var alarm in due)
            {
                lock (Sync)
                {
                    if (alarm.IntervalMillis <= 0) AlarmList.Remove(alarm);
                    else
                        while (alarm.TriggerAtMillis <= (alarm.Rtc ? rtcNow : Looper.UptimeMillis)) alarm.TriggerAtMillis += alarm.IntervalMillis;
                }
                Show("[alarm] fired " + alarm.Operation);
                alarm.Operation.Send();
            }
            return due.Count;
        }

        // ---------- main-thread queue ----------
        /// <summary>Runs the main-thread queue (posts, broadcasts, service and activity starts, due delayed posts) until nothing has run for quietMillis.</summary>
        public static void RunUntilIdle(int quietMillis = 50) => Looper.MainLooper.RunUntilIdle(quietMillis);

        // ---------- start state ----------
        static DeviceState() => Defaults();

        static void Defaults()
        {
            BatteryLevel = 80; BatteryScale = 100; BatteryPlugged = 0; BatteryStatus = 3; BatteryHealth = 2; BatteryVoltage = 4000; BatteryTemperature = 250;
            ScreenOn = true; MusicActive = false; NfcEnabled = true; CanWriteSettings = true;
            Metrics = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3, DensityDpi = DisplayMetricsDensity.Xxhigh, Xdpi = 480, Ydpi = 480 };
            Configuration = new Configuration { Locale = new Java.Util.Locale("en"), ScreenWidthDp = 360, ScreenHeightDp = 640, Orientation = Orientation.Portrait };
            Settings.Clear();
            foreach (var s in new[] { "system/screen_brightness=128", "system/screen_brightness_mode=0", "system/screen_off_timeout=30000",
                                      "system/accelerometer_rotation=1", "global/wifi_on=1", "global/mobile_data=1", "global/airplane_mode_on=0",
                                      "global/bluetooth_on=0", "global/mode_ringer=2", "global/low_power=0", "secure/location_mode=3",
                                      "secure/android_id=5f3c9a1e7b2d4c68" })
                Settings[s.Substring(0, s.IndexOf('='))] = s.Substring(s.IndexOf('=') + 1);
            ContentResolver.MasterSyncAutomatically = true;
        }

        /// <summary>Puts the device back to its start state (battery 80 % on battery, Wi-Fi and data on, Bluetooth off, location on) with no app running and nothing shown.</summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Defaults();
                Observers.Clear(); Receivers.Clear(); Running.Clear(); Stack.Clear(); Services.Clear();
                ShownList.Clear(); ShownIntentList.Clear(); Posted.Clear(); WidgetList.Clear(); AlarmList.Clear();
            }
            Hardware.Camera.Forget();
            PendingIntent.Forget();
            Application.Forget();
            Looper.MainLooper.Clear();
        }
    }
}
