/*
 * Hosts the Xamarin.Forms app as the launcher activity. OnCreate sets fullscreen, crash reporting,
 * analytics, database access and gesture detection, then loads the app and shows ads unless it is
 * the full version. DispatchTouchEvent forwards moves and releases to the navigation bar and
 * passes every touch to a gesture detector. The detector's tap, long-press and fling callbacks
 * open or close the bar or switch charts. Lifecycle methods keep App.IsInForeground current, make
 * sure the battery status service is running and handle the flashlight on pause. Intents carrying
 * an "openSource" extra either reset navigation to the main page or run a shortcut command.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Support.V4.App;
using Plugin.Permissions;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Droid.Services;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages;
using Shared.Helpers;
using Shared.Model;
using Xamarin.Forms;
using Math = System.Math;
using Application = Xamarin.Forms.Application;
using Point = Xamarin.Forms.Point;

namespace BatteryStatusXamarin.Droid
{
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/application_icon_rounded",
        Theme = "@style/SplashTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity,
        ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Created in OnCreate before the Forms app loads. It gets every touch from
        /// DispatchTouchEvent.
        /// </summary>
        private Android.Views.GestureDetector _gestureDetector;
        private GestureListenerEx _gestureListener;

        /// <summary>
        /// For a "plugIn" source, this closes the shortcuts panel, selects the main page menu item
        /// and pops all modal pages without animation. Because of the await, CheckPermissions and
        /// the base call run only after the last pop completes.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            if (intent.GetStringExtra("openSource") == "plugIn")
            {
                if (App.Locator.Main.ShortcutsFullPanelIsVisible)
                    App.Locator.Main.HideShortcutsFullPanelCmd.Execute(null);

                App.Locator.NavigationBar.SelectedPageItem = App.Locator.NavigationBar.MenuItems.FirstOrDefault(x =>
                    x.MenuType == MenuType.MainPage);

                // PageSelection is read again on each pass. The loop stops when it is null or its
                // modal stack is empty.
                while (
                    App.Locator.NavigationBar.PageSelection != null &&
                    App.Locator.NavigationBar.PageSelection.Navigation.ModalStack.Count > 0
                )
                    await App.Locator.NavigationBar.PageSelection.Navigation.PopModalAsync(false);
            }

            // This reads the extras of the new intent passed in, not the activity's original
            // Intent.
            CheckPermissions(intent);

            base.OnNewIntent(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // Exceptions thrown by the permissions plugin are swallowed.
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch
            {

            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // SetActionBar with a Toolbar needs API 21 or later.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                SetActionBar(new Android.Widget.Toolbar(this));

            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);

            App.IsInForeground = true;

            InitInsights();
            InitGoogleAnalytics();

            // The same assignment is repeated in OnResume.
            DbHelper.Connection = DbConnection.Connection;
            DbHelper.FileExists = DbConnection.FileExists;

            InitGestureListener();

            // Forms must be initialized before LoadApplication creates the App.
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());

            if (!App.FullVersion)
            {
                var adsManager = new AdsManager(this);

                adsManager.LoadAd();
            }
        }

        private void InitInsights()
        {
            // A startup crash report is purged synchronously by blocking on Wait.
            Xamarin.Insights.HasPendingCrashReport += (sender, isStartupCrash) =>
            {
                if (isStartupCrash)
                    Xamarin.Insights.PurgePendingCrashReports().Wait();
            };

            if (!Xamarin.Insights.IsInitialized)
            {
                Xamarin.Insights.DisableExceptionCatching = true;

                Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", base.Application.ApplicationContext, false);
            }
        }

        private void InitGoogleAnalytics()
        {
            bool analyticsDebugEnabled = false;

            var analyticsManager = new AnalyticsManager();

            analyticsManager.AnalyticsDebug(analyticsDebugEnabled);
            analyticsManager.GetAnalyticsTracker();
        }

       private void InitGestureListener()
        {
            _gestureListener = new GestureListenerEx();

            _gestureListener.OnSingleTapUpEvent += OnSingleTapUp;
            _gestureListener.OnLongPressEvent += OnLongPress;
            _gestureListener.OnFlingEvent += OnFling;

            _gestureDetector = new Android.Views.GestureDetector(this, _gestureListener);
        }

        /// <summary>
        /// The tap test uses raw screen coordinates against the bar's pixel sizes. For example, a
        /// tap at RawX 10 with a handle width of 20, below the handle Y, opens a closed bar.
        /// </summary>
        public void OnSingleTapUp(object sender, EventArgs<MotionEvent> e)
        {
            // not open bar if a page that supports and requires full gesture support is opened
            if (App.Locator.NavigationBar.IgnorePage())
                return;

            // tap on the left side for opening the bar (if closed)
            if (!App.Locator.NavigationBar.Opened && e.Value.RawX <= App.Locator.NavigationBar.BarOpenHandleWidthPx
                && e.Value.RawY > App.Locator.NavigationBar.BarOpenHandleYPx)
                App.Locator.NavigationBar.OpenBar(false, false);
            else if (App.Locator.NavigationBar.Opened &&
                e.Value.RawX >= App.Locator.NavigationBar.BarWidthPx)
            // tap on the right side to close the bar (if opened)
            {
                App.Locator.NavigationBar.CloseBar(false);
            }
        }

        public void OnLongPress(object sender, EventArgs<MotionEvent> e)
        {
            // not open bar if a page that supports and requires full gesture support is opened
            if (App.Locator.NavigationBar.IgnorePage())
                return;

            // Shows the bar edge at the finger's raw X position.
            App.Locator.NavigationBar.ShowBarEdge(e.Value.RawX);
        }

        public void OnFling(object sender, EventArgs<MotionEvent, MotionEvent, float, float> e)
        {
            // not open bar if a page that supports and requires full gesture support is opened
            if (App.Locator.NavigationBar.IgnorePage())
                return;

            // On the Charts page, a fling whose absolute first float exceeds the second counts as
            // horizontal. An end point right of the start shows the previous chart, and one left
            // of it shows the next. Equal X positions change nothing.
            if (App.Locator.NavigationBar.SelectedPageItem.MenuType == MenuType.Charts &&
                Math.Abs(e.Value3) > Math.Abs(e.Value4))
            {
                // swiping in chart to another chart
                if (e.Value2.RawX > e.Value1.RawX)
                    App.Locator.Charts.PreviousChart();
                else if (e.Value2.RawX < e.Value1.RawX)
                    App.Locator.Charts.NextChart();
            }

            // swipe on the left side with right directino for opening the bar (if closed)
            if (e.Value1.RawX <= App.Locator.NavigationBar.BarOpenHandleWidthPx &&
                e.Value2.RawX > e.Value1.RawX && Math.Abs(e.Value3) > Math.Abs(e.Value4))
            {
                // This check is independent of the chart check above. On Charts, a rightward fling
                // starting inside the handle both switches chart and opens the bar.
                App.Locator.NavigationBar.OpenBar(true, false);
            }
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // bar dragging is handled only for pages that don't require full gesture support
            if (!App.Locator.NavigationBar.IgnorePage())
            {
                // Up ends a bar drag. Move is forwarded only once the main page exists.
                if (ev.Action == MotionEventActions.Up)
                {
                    App.Locator.NavigationBar.HandleBarOnUpEvent();
                }
                else if (ev.Action == MotionEventActions.Move && App.Locator.Main.MainPage != null)
                {
                    App.Locator.NavigationBar.HandleBarOnMoveEvent(ev.RawX);
                }
            }

            // The detector sees every event, even on ignored pages, because its callbacks check
            // IgnorePage themselves. The base dispatch still delivers the touch to the Forms
            // views.
            _gestureDetector.OnTouchEvent(ev);

            return base.DispatchTouchEvent(ev);
        }

        public override void OnBackPressed()
        {
            // Captured before handling so a change of top page can be tracked afterwards.
            var lastPageOnStack = App.Locator.NavigationBar.GetLastPageOnStackName();

            // IgnorePage is read before the back action, and that value later decides whether the
            // page selection is fixed.
            var ignorPage = App.Locator.NavigationBar.IgnorePage();

            // Priority order: close the bar, then hide feedback, then the shortcuts panel, then
            // cancel a running test, and only then the system back.
            if (App.Locator.NavigationBar.Opened)
                App.Locator.NavigationBar.CloseBar();
            else
            {
                if (App.Locator.Main.ShowFeedback)
                {
                    // Feedback is hidden only when no modal page is open. Otherwise this returns
                    // early, skipping the selection fix and tracking.
                    if (App.Locator.Main.MainPage?.Navigation.ModalStack.Count == 0)
                        App.Locator.Main.HideFeedback();
                    else
                        return;
                }
                else if (App.Locator.Main.ShortcutsFullPanelIsVisible)
                {
                    App.Locator.Main.HideShortcutsFullPanelCmd.Execute(null);
                }
                else if (App.Locator.ActivityVMCreated && App.Locator.Activity.IsTestPageOpened())
                {
                    App.Locator.Activity.CancelTestOnBackPress();
                }
                else
                {
                    // Only this branch lets the system handle back.
                    base.OnBackPressed();
                }
            }

            if (!ignorPage)
                App.Locator.NavigationBar.FixPageSelection();

            var actPageName = App.Locator.NavigationBar.GetLastPageOnStackName();

            // Tracking and the analytics page update happen only when the top page name changed.
            if (lastPageOnStack != actPageName)
            {
                Xamarin.Insights.Track($"Back -> {actPageName}");

                var analyticsManager = new AnalyticsManager();

                analyticsManager.SetPage(actPageName);
            }
        }

        protected override void OnStart()
        {
            App.IsInForeground = true;

            base.OnStart();

            // Checks the extras of the activity's launch intent on each start.
            CheckPermissions(this.Intent);
        }

        private void CheckPermissions(Android.Content.Intent intent)
        {
            // This runs on the thread pool. Each extra is removed as it is read, so the same
            // intent does not repeat the shortcut on a later OnStart.
            Task.Run(() =>
            {
                var openSource = intent.GetStringExtra("openSource");

                intent.RemoveExtra("openSource");
                
                if (openSource == "WidgetCameraPermission")
                {
                    App.Locator.Main.ShortcutCmd.Execute(SettingShortcut.Flashlight);
                }
                else if (openSource == "WidgetSettingsPermission")
                {
                    var settingShortcutId = intent.GetStringExtra("SettingShortcutId");

                    intent.RemoveExtra("SettingShortcutId");

                    // The widget supplies the shortcut as its enum name string.
                    var settingShortcut = (SettingShortcut) System.Enum.Parse(typeof(SettingShortcut), settingShortcutId);

                    App.Locator.Main.ShortcutCmd.Execute(settingShortcut);
                }
            });
        }

        protected override void OnResume()
        {
            App.IsInForeground = true;

            DbHelper.Connection = DbConnection.Connection;
            DbHelper.FileExists = DbConnection.FileExists;

            // Without a receiver instance, the service is started. Otherwise the receiver is
            // restarted with App.Battery only if Forms is initialized, and null before that.
            if (BroadcastManager.BSReceiverInstance == null)
            {
                Intent intent = new Intent(this, typeof(BatteryStatusService));

                StartService(intent);
            }
            else
                BroadcastManager.BSReceiverInstance.Start(Xamarin.Forms.Forms.IsInitialized ? App.Battery : null);

            base.OnResume();
        }

        protected override void OnPause()
        {
            App.IsInForeground = false;

            // With the screen on, the Flashlight shortcut runs if FlashlightOffOnExit is set
            // (default true). With the screen off, it runs if FlashlightOffOnLock is set (default
            // false).
            if (FlashlightHelper.IsFlashlightOn)
            {
                var pm = (PowerManager) GetSystemService(PowerService);

                var isScreenOn = pm.IsScreenOn;

                if (isScreenOn && SettingsHelper.GetSetting("FlashlightOffOnExit", true))
                    App.Locator.Main.ShortcutCmd.Execute(SettingShortcut.Flashlight);
                else if (!isScreenOn && SettingsHelper.GetSetting("FlashlightOffOnLock", false))
                    App.Locator.Main.ShortcutCmd.Execute(SettingShortcut.Flashlight);
            }

            // Starts the battery service again if no receiver instance exists.
            if (BroadcastManager.BSReceiverInstance == null)
            {
                Intent intent = new Intent(this, typeof(BatteryStatusService));

                StartService(intent);
            }
            
            // Tooltips are hidden only when no modal page covers the main page. The cast expects
            // MainPage to be the MainPage type.
            if (App.Locator.NavigationBar.PageSelection != null &&
                App.Locator.NavigationBar.PageSelection.Navigation.ModalStack.Count == 0 &&
                App.Locator.Main.MainPage != null)
            {
                ((MainPage) App.Locator.Main.MainPage).HideChargingMarkerTooltips();
            }

            // The widget update service is started on every pause.
            StartService(new Intent(this, typeof(WidgetUpdateService)));

            base.OnPause();
        }

        protected override void OnStop()
        {
            // Cleared again here as well as in OnPause.
            App.IsInForeground = false;

            base.OnStop();
        }
    }
}
