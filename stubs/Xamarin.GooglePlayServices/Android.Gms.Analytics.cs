// Stand-in for Google Play services Analytics: trackers keep every hit they are given in memory; nothing is sent.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Analytics
{
    public sealed class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics Instance = new GoogleAnalytics();

        GoogleAnalytics() { }

        /// <summary>Every hit sent by any tracker, in order: the hit's fields with the tracker's own (&amp;tid, &amp;cd).</summary>
        public static List<IDictionary<string, string>> Hits { get; } = new List<IDictionary<string, string>>();

        public bool DryRun { get; private set; }
        public int LocalDispatchPeriod { get; private set; }

        public static GoogleAnalytics GetInstance(Context context) => Instance;

        public void SetDryRun(bool dryRun) => DryRun = dryRun;
        public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => LocalDispatchPeriod = dispatchPeriodInSeconds;
        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public class Tracker : Java.Lang.Object
    {
        readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        internal Tracker(string trackingId) { _fields["&tid"] = trackingId; }

        public bool ExceptionReporting { get; private set; }

        public virtual void EnableExceptionReporting(bool enable) => ExceptionReporting = enable;

        public virtual void SetScreenName(string screenName) => _fields["&cd"] = screenName;

        /// <summary>
        /// Here DryRun and the dispatch period have no effect, and every hit goes straight into
        /// Hits. The library queues hits for dispatch and sends nothing in dry run.
        /// </summary>
        public virtual void Send(IDictionary<string, string> @params)
        {
            var hit = new Dictionary<string, string>(_fields);
            foreach (var field in @params)
                hit[field.Key] = field.Value;
            GoogleAnalytics.Hits.Add(hit);
        }
    }
}

namespace Android.Gms.Analytics.HitBuilders
{
    public class ScreenViewBuilder : Java.Lang.Object
    {
        public IDictionary<string, string> Build() => new Dictionary<string, string> { { "&t", "screenview" } };
    }

    public class EventBuilder : Java.Lang.Object
    {
        readonly Dictionary<string, string> _fields = new Dictionary<string, string> { { "&t", "event" } };

        public EventBuilder SetCategory(string category) { _fields["&ec"] = category; return this; }
        public EventBuilder SetAction(string action) { _fields["&ea"] = action; return this; }
        public EventBuilder SetLabel(string label) { _fields["&el"] = label; return this; }
        public IDictionary<string, string> Build() => new Dictionary<string, string>(_fields);
    }
}
