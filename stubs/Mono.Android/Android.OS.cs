// Stand-in for Mono.Android's Android.OS: build values, Bundle, and the main-thread Looper/Handler queue the host pumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23
    }

    public static class Build
    {
        /// <summary>
        /// All build values are fixed strings, the same on every run.
        /// </summary>
        public static string Product => "phone";
        public static string Device => "phone";
        public static string Display => "MRA58K";
        public static string Fingerprint => "android/phone/phone:6.0/MRA58K/1:user/release-keys";
        public static string Hardware => "phone";
        public static string Manufacturer => "Android";
        public static string Model => "Phone";
        public static string Board => "phone";
        public static string Brand => "android";
        public static string Serial => "0123456789ABCDEF";

        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 23, whatever the host runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        internal T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public override string ToString() => string.Join(", ", System.Linq.Enumerable.Select(Values, p => p.Key + "=" + p.Value));
    }

    public interface IBinder { }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        /// <summary>
        /// Always binds to the main looper, unlike Android, where this constructor uses the calling
        /// thread's looper and throws if that thread has none.
        /// </summary>
        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { _looper = looper; }

        public bool Post(Action action) { _looper.Enqueue(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { _looper.Enqueue(action, delayMillis); return true; }
    }

    /// <summary>The one main-thread queue: work posted to it runs when the host pumps it (DeviceState.RunUntilIdle).</summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        readonly List<(long Due, long Seq, Action Work)> _queue = new List<(long, long, Action)>();
        readonly SyncContext _context;
        long _seq;

        Looper() { _context = new SyncContext(this); }

        public static Looper MainLooper { get; } = new Looper();

        internal static long UptimeMillis => Clock.ElapsedMilliseconds;

        internal void Enqueue(Action work, long delayMillis)
        {
            lock (_queue)
            {
                _queue.Add((UptimeMillis + Math.Max(0, delayMillis), _seq++, work));
                Monitor.PulseAll(_queue);
            }
        }

        internal void Clear() { lock (_queue) _queue.Clear(); }

        Action TakeDue()
        {
            lock (_queue)
            {
                int best = -1;
                for (int i = 0; i < _queue.Count; i++)
                    if (_queue[i].Due <= UptimeMillis && (best < 0 || _queue[i].Due < _queue[best].Due || _queue[i].Due == _queue[best].Due && _queue[i].Seq < _queue[best].Seq))
                        best = i;
                if (best < 0) return null;
                var work = _queue[best].Work;
                _queue.RemoveAt(best);
                return work;
            }
        }

        /// <summary>Runs posted work (delayed posts once due) until nothing has run for quietMillis.</summary>
        internal void RunUntilIdle(int quietMillis) => OnMainThread(() =>
        {
            var quietSince = UptimeMillis;
            while (UptimeMillis - quietSince < quietMillis)
            {
                var work = TakeDue();
                if (work == null)
                {
                    lock (_queue) Monitor.Wait(_queue, 5);
                    continue;
                }
                Run(work);
                quietSince = UptimeMillis;
            }
        });

        static void Run(Action work)
        {
            try { work(); }
            catch (Exception e) { AndroidEnvironment.Raise(e); }
        }

        // The main thread is the one pumping the queue now, else the one that pumped it last.
        Thread _thread;
        /// <summary>
        /// True from any thread until the queue has first been pumped, unlike Android, which
        /// answers true only on the looper's own thread.
        /// </summary>
        public bool IsCurrentThread => _thread == null || _thread == Thread.CurrentThread;

        /// <summary>Runs host-side work as main-thread work: awaits inside it continue on this queue.</summary>
        internal void OnMainThread(Action work)
        {
            _thread = Thread.CurrentThread;
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            try { work(); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        sealed class SyncContext : SynchronizationContext
        {
            readonly Looper _looper;
            public SyncContext(Looper looper) { _looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);
            /// <summary>
            /// Runs the callback inline on the caller's thread instead of on the main queue.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }
        public bool IsScreenOn => DeviceState.ScreenOn;
        public bool IsPowerSaveMode => DeviceState.Setting("global", "low_power") == "1";
    }
}
