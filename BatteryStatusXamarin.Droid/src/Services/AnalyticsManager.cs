/*
 * Sends screen-view and event hits through a single Google Analytics tracker that is created
 * lazily and kept in a static field, so every instance shares it. GetAnalyticsTracker builds the
 * tracker on first use, and SetPage and both SetEvent overloads send through it. AnalyticsDebug
 * turns dry-run mode on or off on the analytics singleton; in dry-run mode hits are not
 * dispatched.
 */
using Android.App;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using Android.Content;
using Shared.Services;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.AnalyticsManager))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class AnalyticsManager : IAnalyticsManager
    {
        private static Tracker _tracker;

        public void AnalyticsDebug(bool debug)
        {
            var ga = GoogleAnalytics.GetInstance(Application.Context);
            ga.SetDryRun(debug);
        }

        public Tracker GetAnalyticsTracker(Context context = null)
        {
            // The context is consulted only on the first call; later calls return the cached
            // tracker whatever context they pass.
            if (_tracker == null)
            {
                if (context == null)
                    context = Android.App.Application.Context;

                var analytics = GoogleAnalytics.GetInstance(context);
                // Queued hits are dispatched locally every 5 seconds.
                analytics.SetLocalDispatchPeriod(5);
                _tracker = analytics.NewTracker("UA-00000000-0");

                _tracker.EnableExceptionReporting(false);
            }

            return _tracker;
        }

        public void SetPage(string name)
        {
            // The screen name is set on the tracker before the view hit is sent, because the hit
            // takes its screen from the tracker's current state.
            GetAnalyticsTracker().SetScreenName(name);
            GetAnalyticsTracker().Send(new ScreenViewBuilder().Build());
        }

        public void SetEvent(string category, string action, string label)
        {
            SetEvent(null, category, action, label);
        }

        public void SetEvent(Context context, string category, string action, string label)
        {
            GetAnalyticsTracker(context).Send(new EventBuilder()
                .SetCategory(category)
                .SetAction(action)
                .SetLabel(label)
                .Build());
        }
    }
}
