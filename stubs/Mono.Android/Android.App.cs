// Stand-in for Mono.Android's Android.App: activities, application, services, notifications, alarms, pending intents, dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal State LifecycleState;
        View _content;
        Window _window;

        public Activity() { }

        public virtual Intent Intent { get; set; }
        public Application Application => Application.Current;
        public virtual Window Window => _window ?? (_window = new Window());
        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);
        public bool IsFinishing { get; private set; }
        public Result ResultCode { get; private set; }
        public Intent ResultData { get; private set; }

        ScreenOrientation _orientation = ScreenOrientation.Unspecified;
        public virtual ScreenOrientation RequestedOrientation
        {
            get => _orientation;
            set { _orientation = value; DeviceState.Rotate(value); }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        /// <summary>
        /// Always returns false without passing the event on, unlike Android's Activity, which
        /// sends it down the window's view hierarchy and then to OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;
        public virtual void OnBackPressed() => Finish();

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var c in Application.Current?.Callbacks.ToList() ?? new List<Application.IActivityLifecycleCallbacks>()) call(c);
        }

        // Driven by the device (DeviceState) in the order Android uses.
        internal void Create() { LifecycleState = State.Created; OnCreate(null); }
        internal void Start() { LifecycleState = State.Started; OnStart(); }
        internal void Resume() { LifecycleState = State.Resumed; OnResume(); }
        internal void Pause() { LifecycleState = State.Paused; OnPause(); }
        internal void Stop() { LifecycleState = State.Stopped; OnStop(); }
        internal void Destroy() { LifecycleState = State.Destroyed; OnDestroy(); }
        internal void NewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }

        /// <summary>
        /// Does nothing in this stub, while Android makes the toolbar the activity's action bar.
        /// </summary>
        public virtual void SetActionBar(Toolbar toolbar) { }
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void SetContentView(int layoutResID) => _content = LayoutInflater.Inflate(layoutResID, null, false);
        public virtual View FindViewById(int id) => _content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.MainLooper.Enqueue(() => DeviceState.Finish(this), 0);
        }
    }

    public class Application : Context
    {
        static readonly Context Fallback = new FallbackContext();
        internal static Application Current { get; private set; }
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Current = this; }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Current = this; }

        public static Context Context => (Context)Current ?? Fallback;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
        public virtual void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);

        internal static void Forget() => Current = null;

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }

        sealed class FallbackContext : Context { }
    }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    public abstract class Service : Context
    {
        protected Service() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public void StopSelf() => Looper.MainLooper.Enqueue(() => DeviceState.StopService(GetType()), 0);
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000L;
        internal AlarmManager() { }

        public virtual void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
            DeviceState.SetAlarm(new DeviceState.Alarm(type, triggerAtMillis, intervalMillis, operation));

        public virtual void Cancel(PendingIntent operation) => DeviceState.CancelAlarm(operation);
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal AlertDialog() { }

        public class Builder : Java.Lang.Object
        {
            string _message, _positive;
            EventHandler<DialogClickEventArgs> _onPositive;

            public Builder(Context context) { }
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _positive = text; _onPositive = handler; return this; }

            // The dialog is shown as a line and answered with its positive button.
            public virtual AlertDialog Show()
            {
                var dialog = new AlertDialog();
                DeviceState.Show("[dialog] " + _message + " [" + _positive + "]");
                Looper.MainLooper.Enqueue(() => _onPositive?.Invoke(dialog, new DialogClickEventArgs(-1)), 0);
                return dialog;
            }
        }
    }

    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public class Notification : Java.Lang.Object
    {
        internal Notification() { }

        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public bool Ongoing { get; private set; }
        public RemoteViews Content { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public Uri Sound { get; private set; }
        public NotificationDefaults Defaults { get; private set; }
        public string IconName => ResourceTable.NameOf(SmallIcon)?.Name ?? SmallIcon.ToString();

        public override string ToString() =>
            (Title != null || Text != null ? Title + ": " + Text : Content?.ToString()) + " (" + IconName + ")";

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();

            public Builder(Context context) { }
            public virtual Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public virtual Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public virtual Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public virtual Builder SetContent(RemoteViews views) { _n.Content = views; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            /// <summary>
            /// The ticker, priority, category, visibility and color setters ignore their argument
            /// and record nothing on the notification, unlike Android's builder, which stores each
            /// of them.
            /// </summary>
            public Builder SetTicker(string tickerText) => this;
            public virtual Builder SetPriority(int pri) => this;
            public virtual Builder SetCategory(string category) => this;
            public virtual Builder SetVisibility(NotificationVisibility visibility) => this;
            public virtual Builder SetDefaults(NotificationDefaults defaults) { _n.Defaults = defaults; return this; }
            public virtual Builder SetColor(int argb) => this;
            public virtual Builder SetSound(Uri sound) { _n.Sound = sound; return this; }

            public virtual Notification Build() => (Notification)_n.MemberwiseClone();
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        public virtual void Notify(int id, Notification notification) => DeviceState.Notify(id, notification);
        public virtual void Cancel(int id) => DeviceState.CancelNotification(id);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> Issued = new List<PendingIntent>();
        readonly string _kind;
        readonly int _requestCode;

        PendingIntent(string kind, int requestCode, Intent intent) { _kind = kind; _requestCode = requestCode; Intent = intent; }

        /// <summary>The intent this PendingIntent sends.</summary>
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get("activity", requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get("broadcast", requestCode, intent, flags);

        // Android hands back the same PendingIntent for an equal request (extras do not count); UpdateCurrent replaces its extras.
        static PendingIntent Get(string kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Issued)
            {
                var same = Issued.FirstOrDefault(p => p._kind == kind && p._requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (same == null) Issued.Add(same = new PendingIntent(kind, requestCode, new Intent(intent)));
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) same.Intent = new Intent(intent);
                return same;
            }
        }

        public void Send() => Send(null);

        internal void Send(Intent fillIn)
        {
            var intent = new Intent(Intent);
            // Only the fill-in intent's extras are merged here, while Android's fill-in can also
            // supply the action, data, type and categories when the stored intent lacks them.
            if (fillIn?.Extras != null) intent.PutExtras(fillIn.Extras);
            if (_kind == "activity") DeviceState.StartActivity(intent);
            else DeviceState.SendBroadcast(intent);
        }

        internal static void Forget() { lock (Issued) Issued.Clear(); }

        public override string ToString() => _kind + " " + Intent;
    }
}
