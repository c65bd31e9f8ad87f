/*
 * Refreshes the home-screen battery widgets and the status-bar notification, and posts
 * low-battery, fast-drain and full-battery notices. A started service takes one battery snapshot
 * and reads stored settings under a lock on the shared database connection. It clears the low and
 * full "sent" flags when their conditions lapse, re-renders each enabled widget size through
 * WidgetHelper, and decides which notices to post, writing back sent flags and times. WidgetHelper
 * builds RemoteViews by computing a charge or discharge time estimate, choosing layout and texts,
 * drawing the background and battery fill as bitmaps, and attaching a tap intent that opens
 * MainActivity. The notification view also picks its layout by activity count and phone or tablet.
 * An int range extension and a RemoteViewsService that hands out a shortcuts factory complete the
 * file.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Droid.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Shared.Helpers;
using Shared.Resources;
using Plugin.CurrentActivity;
using Shared;

namespace BatteryStatusXamarin.Droid.Services
{
    /// <summary>
    /// Android service whose every start runs one complete refresh pass; it offers no binding.
    /// </summary>
    [Service]
    public class WidgetUpdateService : Service
    {
        /// <summary>
        /// One pass reads settings, resets stale flags, refreshes widgets and the status bar, then
        /// checks the drain, low and full notices before stopping itself. The single battery
        /// snapshot is reused by every check, so all decisions in a pass see the same level and
        /// power source.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var battery = new BatteryStatusXamarin.Services.Battery();
            bool WidgetSmallEnabled = false;
            bool WidgetMediumEnabled = false;
            bool WidgetWideEnabled = false;
            bool NotificationStatusBarEnabled = false;
            bool NotifyWhenBatteryFull = false;
            bool flagBatteryFull = false;
            DateTime flagBatteryFullLast;
            int StatusBarIconFlag;
            bool NotifyWhenBatteryDischargingFast = false;
            bool NotifyWhenBatteryLow = false;
            int LowBatteryThreshold;
            bool NotifyOnLowBatteryUntilPluggedIn;
            bool NotifyOnLowBatteryLowBatterySent;
            DateTime LastLowBatteryNotification;
            bool NotifyWhenBatteryFullTillUnplugged;
            int FullBatteryThreshold;

            // The resets below run inside the same lock before the flags are read at 65 and 69. A
            // flag cleared here is therefore already false for this pass's decisions. If the reads
            // came first, a renewed notice would wait one extra pass.
            lock (DbConnection.Connection)
            {
                FullBatteryThreshold = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMax", 100);

                // after charging a bit, reset full notification settings
                if (battery.Level < FullBatteryThreshold)
                {
                    // With a threshold of 80, reaching 85% on a charger sends the full notice and
                    // sets the flag. Once the level falls to 79 the flag clears, so the next climb
                    // to 80 notifies again.
                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullSent", false);
                } 
                // reset low battery notification
                if (battery.PowerSource != BatteryStatusXamarin.Services.PowerSource.Battery)
                {
                    // Any non-battery power source clears the low flag, so after plugging in and
                    // unplugging, the next drop to the threshold notifies afresh.
                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowSent", false);
                }
                WidgetSmallEnabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetSmallEnabled", false);
                WidgetMediumEnabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetMediumEnabled", false);
                WidgetWideEnabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetWideEnabled", false);
                // When nothing is stored, the status-bar notice and the drain, low and full
                // notices default to on, while every widget size defaults to off.
                NotificationStatusBarEnabled = DbHelper.GetSetting(DbConnection.Connection, "NotificationStatusBar", true);
                NotifyWhenBatteryDischargingFast = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryDischargingFast", true);
                NotifyWhenBatteryLow = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryLow", true);
                // Defaults to 25, and the check at 102 uses <=, so exactly 25% already counts as
                // low.
                LowBatteryThreshold = DbHelper.GetSetting(DbConnection.Connection, "LowBatteryThreshold", 25);
                NotifyOnLowBatteryLowBatterySent = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryLowSent", false);
                NotifyOnLowBatteryUntilPluggedIn = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryLowUntilPluggedIn", false);
                // The fallback default(DateTime) is DateTime.MinValue, which is earlier than any
                // "now minus 30 minutes", so with no stored time the repeat test passes.
                LastLowBatteryNotification = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryLowLast", default(DateTime));
                NotifyWhenBatteryFull = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryFull", true);
                flagBatteryFull = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryFullSent", false);
                NotifyWhenBatteryFullTillUnplugged = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryFullTillUnplugged", false);
                flagBatteryFullLast = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryFullLast", default(DateTime));

                // Passed unchanged to StatusBarNotification at 91; defaults to 1.
                StatusBarIconFlag = DbHelper.GetSetting(DbConnection.Connection, "StatusBarIcon", 1);
            }

            // Update widgets
            if (WidgetSmallEnabled)
            {
                // Each enabled size is rendered on its own; UpdateWidget pushes the views to every
                // placed instance of that size's provider.
                WidgetHelper.UpdateWidget(this, WidgetLayout.Layout1x1);
            }
            if (WidgetMediumEnabled)
            {
                WidgetHelper.UpdateWidget(this, WidgetLayout.Layout2x1);
            }
            if (WidgetWideEnabled)
            {
                WidgetHelper.UpdateWidget(this, WidgetLayout.Layout3x1);
            }
            if (NotificationStatusBarEnabled)
            {
                // The second argument is true for any non-battery source, that is, whenever
                // external power is connected.
                new NotificationService().StatusBarNotification(StatusBarIconFlag, battery.PowerSource != BatteryStatusXamarin.Services.PowerSource.Battery);
            }
            if (NotifyWhenBatteryDischargingFast && battery.PowerSource == BatteryStatusXamarin.Services.PowerSource.Battery)
            {
                // Drain notification
                var notificationService = new NotificationService();
                // Called on every pass while unplugged if enabled; whether a notice actually
                // appears is decided inside NotificationBatteryDrain.
                notificationService.NotificationBatteryDrain();
            }

            // Notify user on low battery
            if (NotifyWhenBatteryLow &&
                battery.Level <= LowBatteryThreshold &&
                battery.PowerSource == BatteryStatusXamarin.Services.PowerSource.Battery)
            {
                // && binds tighter than ||, so this notifies if no low notice was sent since power
                // was last connected, or if the repeat option is on and the last notice is over 30
                // minutes old. For example, with sent, option on and the last notice 40 minutes
                // ago, it notifies again; at 20 minutes it skips.
                if (NotifyOnLowBatteryLowBatterySent == false ||
                    NotifyOnLowBatteryUntilPluggedIn &&
                    LastLowBatteryNotification < DateTime.Now.AddMinutes(-30))
                {
                    var notificationService = new NotificationService();
                    notificationService.NotificationBatteryLow(battery.Level);
                    lock (DbConnection.Connection)
                    {
                        // Storing the flag and time after posting makes later passes skip until
                        // the flag is cleared at 56 or, with the repeat option, 30 minutes pass.
                        DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowSent", true);
                        DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowLast", DateTime.Now);
                    }
                }
            }
            
            if (NotifyWhenBatteryFull)
            {
                // Passes when the level is 100% in the Full state, or when a custom threshold
                // under 100 has been reached, and in both cases only on external power. With
                // threshold 80 and level 82 on a charger it passes; with threshold 100 at 100%
                // still in the Charging state it waits for Full.
                if ((battery.Level == 100 && battery.ChargingState == ChargingState.Full ||
                    FullBatteryThreshold < 100 && battery.Level >= FullBatteryThreshold)
                    &&
                    battery.PowerSource != PowerSource.Battery)
                {
                    // Check if we need to display full battery
                    if (flagBatteryFull == false ||
                        // flag sent and stay until unplugged, refresh in 30 minutes if still plugged
                        NotifyWhenBatteryFullTillUnplugged &&
                        flagBatteryFullLast < DateTime.Now.AddMinutes(-30))
                    {
                        var notificationService = new NotificationService();
                        notificationService.NotificationBatteryFull(FullBatteryThreshold, battery.Level);
                        lock (DbConnection.Connection)
                        {
                            // The flag stays set until the level drops below the threshold (reset
                            // at 51), which blocks duplicate notices between passes.
                            DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullSent", true);
                            DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullLast", DateTime.Now);
                        }
                    }
                }
            }

            // All the work above is synchronous, so the service stops itself at once; the next
            // refresh needs a new start.
            StopSelf();
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Returning null means clients cannot bind; the service is only used through starts.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }
    }

    /// <summary>
    /// Static builders of RemoteViews for the widgets and the status-bar notification, drawing on
    /// live battery data and stored display settings.
    /// </summary>
    public static class WidgetHelper
    {

        public static void UpdateWidget(Context context, WidgetLayout layout)
        {
            RemoteViews views = UpdateWidgetView(context, layout);

            // update widget
            ComponentName thisWidget = null;
            // Each layout maps to its widget provider by Java class name, so these strings must
            // match the registered provider classes.
            switch (layout)
            {
                case WidgetLayout.Layout1x1:
                    thisWidget = new ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetSmall");
                    break;
                case WidgetLayout.Layout2x1:
                    thisWidget = new ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetMedium");
                    break;
                case WidgetLayout.Layout3x1:
                    thisWidget = new ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetWide");
                    break;
            }
            // The ComponentName overload updates all instances of that provider with the same
            // views.
            AppWidgetManager.GetInstance(context).UpdateAppWidget(thisWidget, views);
        }

        public static RemoteViews UpdateWidgetView(Context context, WidgetLayout layout)
        {
            var battery = new BatteryStatusXamarin.Services.Battery();
            // The fill bitmap keeps a 22:37 width-to-height ratio at 37 pixels tall; the cast to
            // int truncates.
            int BatteryW = (int)(37.0d * (22.0d / 37.0d));
            int BatteryH = 37;
            Xamarin.Forms.Color widgetColor = Xamarin.Forms.Color.FromHex("#ffffff");

            int layoutView = 0;
            TimeSpan remainingTime;
            string sTimeLeft = "";
            string WidgetBackgroundColor;
            int WidgetBackgroundOpacity;
            int WidgetFillColor;
            int BatteryLevelThresholdHigh;
            int BatteryLevelThresholdMedium;
            bool TimeLeftDataSource;
            int TimeLeftFormat;
            int ReferenceLevelMin;
            int ReferenceLevelMax;
            lock (DbConnection.Connection)
            {
                // The default colour comes with a default opacity of 0, so without stored settings
                // the background is fully transparent.
                WidgetBackgroundColor = DbHelper.GetSetting(DbConnection.Connection, "WidgetBackgroundColor", "#f44336");
                WidgetBackgroundOpacity = DbHelper.GetSetting(DbConnection.Connection, "WidgetBackgroundOpacity", 0);
                WidgetFillColor = DbHelper.GetSetting(DbConnection.Connection, "WidgetFillColor", 0);
                BatteryLevelThresholdHigh = DbHelper.GetSetting(DbConnection.Connection, "BatteryLevelThresholdHigh", 70);
                BatteryLevelThresholdMedium = DbHelper.GetSetting(DbConnection.Connection, "BatteryLevelThresholdMedium", 35);
                // A stored index of 1 selects the average-based discharge estimate; any other
                // value uses RemainingTime.
                TimeLeftDataSource = DbHelper.GetSetting(DbConnection.Connection, "TimeLeftDataSourceSelectedIndex", 0) == 1;
                TimeLeftFormat = DbHelper.GetSetting(DbConnection.Connection, "TimeLeftFormatSelectedIndex", 0);
                ReferenceLevelMin = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMin", 0);
                ReferenceLevelMax = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMax", 100);
            }

            // While charging, the estimate is time up to ReferenceLevelMax; otherwise it is time
            // down to ReferenceLevelMin.
            if (battery.Charging)
            {
                remainingTime = StatsHelperDroid.TimeToFullCharge(battery, ReferenceLevelMax);
            }
            else
            {
                remainingTime =
                TimeLeftDataSource
                ? StatsHelperDroid.RemainingTimeAverage(battery.Level, ReferenceLevelMin)
                : StatsHelperDroid.RemainingTime(battery.Level, ReferenceLevelMin);
            }

            float textSizeBattery = 14;
            float textSizeLevel = 9;
            // Stays -1 unless EmptyDateTimeShort sets it through out, so the size tweak at 284
            // only reacts to that call.
            int emptyDays = -1;

            string time_left_label;
            Android.Graphics.Color color;
            Bitmap backgroundBitmap;
            RemoteViews views;
            int opacityRGB;
            string opacityRGBh;
            int opacityFlag;
            int start;
            Paint paint;
            Bitmap bitmap;
            Intent intent;
            PendingIntent pendingIntent;
            switch (layout)
            {
                case WidgetLayout.Layout1x1:
                    layoutView = battery.Charging ? Resource.Layout.battery_status_widget_small_charging : Resource.Layout.battery_status_widget_small;

                    // Format index 1 shows a short date-time form; any other index shows a
                    // duration.
                    sTimeLeft = TimeLeftFormat == 1
                        ? ParseTime.EmptyDateTimeShort(remainingTime, true, out emptyDays)
                        : ParseTime.ParseTimeForWidget(remainingTime);
                    // A zero estimate shows the not-available text, except when charging at or
                    // above the max level, where the formatted zero is kept.
                    if (remainingTime == TimeSpan.Zero)
                    {
                        if (!battery.Charging ||
                            (battery.Charging && battery.Level < ReferenceLevelMax)
                            )
                        {
                            sTimeLeft = AppResources.NotAvailableShort;
                        }
                    }
                    // "100%" needs three digits, so the level text shrinks from 9 to 8.
                    if (battery.Level == 100)
                    {
                        textSizeLevel = 8;
                    }
                    break;
                case WidgetLayout.Layout2x1:
                    layoutView = battery.Charging ? Resource.Layout.battery_status_widget_medium_charging : Resource.Layout.battery_status_widget_medium;
                    // IsCharged simply mirrors battery.Charging and becomes the second argument of
                    // EmptyDateTimeShort.
                    bool IsCharged = false;
                    if (battery.Charging)
                    {
                        IsCharged = true;
                    }

                    sTimeLeft = TimeLeftFormat == 1
                        ? ParseTime.EmptyDateTimeShort(remainingTime, IsCharged, out emptyDays)
                        : ParseTime.ParseTimeForWidget(remainingTime);
                    if (remainingTime == TimeSpan.Zero)
                    {
                        if (!battery.Charging ||
                            (battery.Charging && battery.Level < ReferenceLevelMax)
                            )
                        {
                            sTimeLeft = AppResources.NotAvailableShort;
                            // This break leaves the whole switch at once, so the text-size change
                            // below is skipped for the not-available case.
                            break;
                        }
                    }
                    if (battery.Charging)
                    {
                        if (TimeLeftFormat == 1)
                        {
                            // When charging in the date-time format and EmptyDateTimeShort
                            // reported emptyDays above 0, the time text shrinks from 14 to 10.
                            if (emptyDays > 0)
                            {
                                textSizeBattery = 10;
                            }
                        }
                    }
                    break;
                case WidgetLayout.Layout3x1:
                    // The wide layout checks in order: fully charged at 100%, then charging at or
                    // past the max level, and only otherwise shows the estimate.
                    layoutView = battery.Charging ? Resource.Layout.battery_status_widget_wide_charging : Resource.Layout.battery_status_widget_wide;
                    // replace with Unplug now if battery is charging fully
                    if (battery.ChargingState == ChargingState.Full && battery.Level == 100)
                    {
                        sTimeLeft = AppResources.StatsTimeToFullChargeFull;
                    }
                    else if (battery.ChargingState == ChargingState.Charging && battery.Level >= ReferenceLevelMax)
                    {
                        // Uses the UnplugNow text with its last character removed.
                        sTimeLeft = AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1);
                    }
                    else
                    {
                        sTimeLeft = TimeLeftFormat == 1
                            ? ParseTime.EmptyDateTime(remainingTime, true)
                            : ParseTime.ParseTimeForWidgetWide(remainingTime);

                        // Zero here means charging at 100% without the Full state, which shows
                        // FewMinutes, or no estimate at all, which shows the not-available text.
                        if (remainingTime == TimeSpan.Zero)
                        {
                            if (battery.Charging && battery.Level == 100)
                            {
                                sTimeLeft = AppResources.FewMinutes;
                            }
                            else
                            {
                                sTimeLeft = AppResources.NotAvailableShort;
                            }
                        }
                    }
                    break;
            }

            views = new RemoteViews(context.PackageName, layoutView);

            views.SetTextViewText(Resource.Id.widgetBatteryTimeLeft, sTimeLeft);

            if (layout == WidgetLayout.Layout3x1)
            {
                // Only the wide layout has a label above the time text.
                time_left_label = TimeLeftLabelWide(battery, TimeLeftFormat, ReferenceLevelMin, ReferenceLevelMax);
                views.SetTextViewText(Resource.Id.widgetBatteryTimeLeftLabel, time_left_label);
            }
            if (textSizeBattery != -1 && layout == WidgetLayout.Layout2x1)
            {
                // Unit 2 is TypedValue's SP unit, so these sizes scale with the user's font
                // setting.
                views.SetTextViewTextSize(Resource.Id.widgetBatteryTimeLeft, 2, textSizeBattery);
            }

            views.SetTextViewText(Resource.Id.widgetBatteryLevel, battery.Level + "%");
            if (textSizeLevel != -1 && layout == WidgetLayout.Layout1x1)
            {
                views.SetTextViewTextSize(Resource.Id.widgetBatteryLevel, 2, textSizeLevel);
            }

            // background color
            
            opacityRGB = (int)(255 * WidgetBackgroundOpacity / 100.0d);
            // The opacity percentage becomes a two-digit hex alpha: 50 gives 255*50/100.0 = 127.5,
            // truncated to 127, which is "7f"; 100 gives "ff" and 0 gives "00".
            opacityRGBh = opacityRGB.ToString("x2");
            opacityFlag = 0;
            if (WidgetBackgroundColor.StartsWith("#"))
            {
                opacityFlag = 1;
            }
            // The alpha goes right after a leading '#', or at the start if there is none, so
            // "#f44336" at 50% becomes "#7ff44336", which FromHex reads as AARRGGBB.
            WidgetBackgroundColor = WidgetBackgroundColor.Insert(opacityFlag, opacityRGBh);
            color = Xamarin.Forms.Color.FromHex(WidgetBackgroundColor).ToAndroid();
            // The background is a 1x1 bitmap filled with that ARGB colour and set on the
            // widget_background image view.
            backgroundBitmap = Bitmap.CreateBitmap(1, 1, global::Android.Graphics.Bitmap.Config.Argb8888);
            new Canvas(backgroundBitmap).DrawColor(color);
            views.SetImageViewBitmap(Resource.Id.widget_background, backgroundBitmap);

            // battery fill color
            if (WidgetFillColor == 0)
            {
                // A fill setting of 0 means plain white; any other value colours the fill by
                // level.
                widgetColor = Xamarin.Forms.Color.White;
            }
            else
            {
                // Both comparisons are strict: with the defaults 70/35, 71% is green, 70% and 36%
                // are orange, and 35% is red.
                if (battery.Level > BatteryLevelThresholdHigh)
                {
                    widgetColor = GlobalConstants.GreenColor;
                }
                else if (battery.Level > BatteryLevelThresholdMedium)
                {
                    widgetColor = GlobalConstants.OrangeColor;
                }
                else
                {
                    widgetColor = GlobalConstants.RedColor;
                }
            }

            // start is the top row of the fill, drawn down to the bottom. At 50%, 37*50/100.0 =
            // 18.5 truncates to 18, so start is 19; 100% gives 0, a full bar, and 0% gives 37, an
            // empty one.
            start = BatteryH - (int)(BatteryH * battery.Level / 100.0d);

            paint = new Paint()
            {
                AntiAlias = true,
                StrokeWidth = 1,
                Color = widgetColor.ToAndroid()
            };
            bitmap = Bitmap.CreateBitmap(BatteryW, BatteryH, global::Android.Graphics.Bitmap.Config.Argb8888);
            new Canvas(bitmap).DrawRect(0, start, BatteryW, BatteryH, paint);

            views.SetImageViewBitmap(Resource.Id.widget_battery, bitmap);

            // Register an onClickListener
            // clicking anywhere opens the app
            intent = new Intent(context, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            // Request code 0 with UpdateCurrent reuses a single PendingIntent across renders and
            // refreshes its contents each time.
            pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);
            views.SetOnClickPendingIntent(Resource.Id.widget_view, pendingIntent);

            return views;
        }

        /// <summary>
        /// Builds the status-bar notification view using the same estimate and text rules as the
        /// wide widget, always with a white fill, and with per-activity time estimates from
        /// ActivityHelper.
        /// </summary>
        public static RemoteViews UpdateNotificationView(Context context)
        {
            var battery = new BatteryStatusXamarin.Services.Battery();
            var device = new Device();
            // The notification fill keeps a 17:28 ratio at 28 pixels tall.
            int BatteryW = (int)(28.0d * (17.0d / 28.0d));
            int BatteryH = 28;
            Xamarin.Forms.Color widgetColor = Xamarin.Forms.Color.FromHex("#ffffff");

            TimeSpan remainingTime;
            string sTimeLeft = "";
            bool TimeLeftDataSource;
            int TimeLeftFormat;
            int ReferenceLevelMin;
            int ReferenceLevelMax;
            lock (DbConnection.Connection)
            {
                TimeLeftDataSource = DbHelper.GetSetting(DbConnection.Connection, "TimeLeftDataSourceSelectedIndex", 0) == 1;
                TimeLeftFormat = DbHelper.GetSetting(DbConnection.Connection, "TimeLeftFormatSelectedIndex", 0);
                ReferenceLevelMin = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMin", 0);
                ReferenceLevelMax = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMax", 100);
            }
            // Must run before 466, because it fills the static ActivityHelper.Activities list that
            // drives the layout choice and slot filling.
            ActivityHelper.LoadActivities(DbConnection.Connection, device, battery.Level, ReferenceLevelMin, false, false);
            if (battery.Charging)
            {
                remainingTime = StatsHelperDroid.TimeToFullCharge(battery, ReferenceLevelMax);
            }
            else
            {
                remainingTime =
                TimeLeftDataSource
                ? StatsHelperDroid.RemainingTimeAverage(battery.Level, ReferenceLevelMin)
                : StatsHelperDroid.RemainingTime(battery.Level, ReferenceLevelMin);
            }

            // replace with Unplug now if battery is charging fully
            if (battery.ChargingState == ChargingState.Full && battery.Level == 100)
            {
                sTimeLeft = AppResources.StatsTimeToFullChargeFull;
            }
            else if (battery.ChargingState == ChargingState.Charging && battery.Level >= ReferenceLevelMax)
            {
                sTimeLeft = AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1);
            }
            else
            {
                sTimeLeft = TimeLeftFormat == 1
                    ? ParseTime.EmptyDateTime(remainingTime, true)
                    : ParseTime.ParseTimeForWidgetWide(remainingTime);

                if (remainingTime == TimeSpan.Zero)
                {
                    if (battery.Charging && battery.Level == 100)
                    {
                        sTimeLeft = AppResources.FewMinutes;
                    }
                    else
                    {
                        sTimeLeft = AppResources.NotAvailableShort;
                    }
                }
            }

            // activities section
            RemoteViews views;
            int activitiesCount = ActivityHelper.Activities.Count;
            int layout = 0;
            string layoutBuilder = "bs_notification";
            bool isTablet = !DeviceHelper.IsPhone(new Display());
            if (activitiesCount > 0)
            {
                if (isTablet)
                {
                    // Tablets have only two activity layouts: 1-2 activities use "_a2_tablet" and
                    // more use "_a4_tablet", while phones use the exact count. For example, a
                    // phone with 3 activities while charging gives "bs_notification_a3_charging",
                    // and a tablet with 3 activities unplugged gives "bs_notification_a4_tablet".
                    layoutBuilder += string.Format("_a{0}_tablet", activitiesCount <= 2 ? 2 : 4);
                }
                else
                {
                    layoutBuilder += string.Format("_a{0}", activitiesCount);
                }
            }
            if (battery.Charging)
            {
                layoutBuilder += "_charging";
            }
            // The layout is resolved by name at runtime, so the built string must match an
            // existing layout resource.
            layout = context.Resources.GetIdentifier(layoutBuilder,
                                    "layout", context.PackageName);

            views = new RemoteViews(context.PackageName, layout);

            // time left label
            views.SetTextViewText(Resource.Id.widgetBatteryTimeLeft, sTimeLeft);

            string time_left_label = TimeLeftLabelWide(battery, TimeLeftFormat, ReferenceLevelMin, ReferenceLevelMax);
            views.SetTextViewText(Resource.Id.widgetBatteryTimeLeftLabel, time_left_label);

            views.SetTextViewText(Resource.Id.widgetBatteryLevel, battery.Level + "%");

            // battery bitmap
            int start = BatteryH - (int)(BatteryH * battery.Level / 100.0d);

            Paint paint = new Paint()
            {
                AntiAlias = true,
                StrokeWidth = 1,
                Color = widgetColor.ToAndroid()
            };
            // The same fill rule at 28 pixels: at 50%, 28*0.5 = 14, so rows 14 to 28 are filled.
            Bitmap bitmap = Bitmap.CreateBitmap(BatteryW, BatteryH, global::Android.Graphics.Bitmap.Config.Argb8888);
            new Canvas(bitmap).DrawRect(0, start, BatteryW, BatteryH, paint);

            views.SetImageViewBitmap(Resource.Id.widget_battery, bitmap);

            if (activitiesCount > 0)
            {
                int activityStart = 0;
                int activityEnd = activitiesCount;
                // The hour and minute parts normally sit on separate lines; a phone showing three
                // activities puts them on one line with a space.
                string timeLeftSpace = Environment.NewLine;
                if (isTablet)
                {
                    // Tablet slots are filled from the right. With limit 4 and 3 activities, start
                    // is 1 and end is 4, so activities 0 to 2 go into slots 2 to 4 and slot 1 is
                    // blanked below. With 1 activity and limit 2, slot 2 is filled and slot 1
                    // blanked.
                    int limit = activitiesCount <= 2 ? 2 : 4;
                    activityStart = limit - activitiesCount;
                    activityEnd = limit;
                }
                else
                {
                    if (activitiesCount == 3)
                    {
                        timeLeftSpace = " ";
                    }
                }
                for (int i = activityStart; i < activityEnd; i++)
                {
                    // Slot view IDs are 1-based names resolved at runtime, while the activity list
                    // index is i - activityStart.
                    int idImg = context.Resources.GetIdentifier(string.Format("activity{0}_img", i + 1),
                                        "id", context.PackageName);
                    // The activity's icon file name without ".png" is used as a drawable resource
                    // name.
                    int drawableImg = context.Resources.GetIdentifier(ActivityHelper.Activities[i - activityStart].Icon.Replace(".png", ""),
                                        "drawable", context.PackageName);
                    int idTimeLeft = context.Resources.GetIdentifier(string.Format("activity{0}_time_left", i + 1),
                                        "id", context.PackageName);
                    views.SetImageViewResource(idImg, drawableImg);
                    TimeSpan activityTimeLeft = ActivityHelper.Activities[i - activityStart].TimeLeft;
                    // The placeholders give hours, hour letter, separator, minutes and minute
                    // letter in that order. The TotalHours cast truncates and is not capped at 24,
                    // so 26 h 5 min shows 26 and 5; Minutes is only the 0-59 remainder.
                    string activityText = string.Format("{0}{1}{4}{2}{3}",
                     (int)activityTimeLeft.TotalHours, AppResources.HourFirstLetter,
                     activityTimeLeft.Minutes, AppResources.MinuteFirstLetter, timeLeftSpace);
                    views.SetTextViewText(idTimeLeft, activityText);
                    if (isTablet)
                    {
                        // Tablet text is 14 sp in the two-slot layout and 10 sp in the four-slot
                        // one.
                        views.SetTextViewTextSize(idTimeLeft, 2, activitiesCount <= 2 ? 14 : 10);
                    }
                }
                if (isTablet)
                {
                    // hides remaining activity placeholders
                    for (int i = activityStart - 1; i >= 0; i--)
                    {
                        // Walks the unused leading slots from activityStart-1 down to 0; there are
                        // none when the activities fill the layout.
                        int idImg = context.Resources.GetIdentifier(string.Format("activity{0}_img", i + 1),
                                        "id", context.PackageName);
                        int idTimeLeft = context.Resources.GetIdentifier(string.Format("activity{0}_time_left", i + 1),
                                            "id", context.PackageName);

                        // A blanked slot gets a transparent 1x1 image, empty text and a 0.1 sp
                        // size, so it takes up almost no space.
                        Bitmap emptyBitmap = Bitmap.CreateBitmap(1, 1, global::Android.Graphics.Bitmap.Config.Argb8888);
                        Paint transparentPaint = new Paint()
                        {
                            AntiAlias = true,
                            StrokeWidth = 1,
                            Color = Android.Graphics.Color.Transparent
                        };
                        new Canvas(emptyBitmap).DrawRect(0, 0, 1, 1, transparentPaint);
                        views.SetImageViewBitmap(idImg, emptyBitmap);
                        views.SetTextViewText(idTimeLeft, "");
                        views.SetTextViewTextSize(idTimeLeft, 2, (float).1);
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Builds the label for the time text: completion wording while charging, remaining-time
        /// wording otherwise, with format 0 picking duration wording and any other value picking
        /// date-time wording.
        /// </summary>
        private static string TimeLeftLabelWide(BatteryStatusXamarin.Services.Battery battery, int format, int refLevelMin, int refLevelMax)
        {
            string label = "";

            if (battery.Charging)
            {
                if (refLevelMax == 100)
                {
                    label = format == 0
                        ? AppResources.StatsTimeToFullCharge
                        : AppResources.TimeLeftFullAt;
                }
                else
                {
                    // A max level under 100 switches to the reference-level text, with refLevelMax
                    // filled into its placeholder.
                    label = string.Format(format == 0
                        ? AppResources.StatsTimeToFullChargeRefLevel
                        : AppResources.TimeLeftFullAtRefLevel, refLevelMax);
                }

                // At 100% while not yet in the Full state, a trickle-charging note in parentheses
                // is added before a trailing colon if there is one, or at the end otherwise, so a
                // label "X:" becomes "X (note):".
                if (battery.Level == 100 && battery.ChargingState != ChargingState.Full)
                {
                    int insert_position = (label.EndsWith(AppResources.Colon)) ? label.Length - 1 : label.Length;
                    string extends = string.Format(" ({0})", AppResources.TrickleCharging);

                    label = label.Insert(insert_position, extends);
                }
            }
            else
            {
                if (refLevelMin == 0)
                {
                    label = format == 0
                        ? AppResources.StatsTimeLeft
                        : AppResources.TimeLeftLabel2;
                }
                else
                {
                    // A min level above 0 switches to the reference-min text, with refLevelMin
                    // filled in.
                    label = string.Format(format == 0
                        ? AppResources.TimeLeftRefMin
                        : AppResources.TimeLeftDateTimeRefMin, refLevelMin);
                }
            }
            return label;
        }

    }

    public static class IntExtensions
    {
        public static bool Between(this int x, int a, int b, bool inclusive = true)
        {
            // Inclusive by default: 5.Between(1, 5) is true, 5.Between(1, 5, false) is false, and
            // 3.Between(1, 5, false) is true.
            return inclusive ? x >= a && x <= b : x > a && x < b;
        }
    }

    /// <summary>
    /// The BIND_REMOTEVIEWS permission limits binding to the system's remote-views host, and
    /// Exported = false keeps it inside the app.
    /// </summary>
    [Service(Permission = "android.permission.BIND_REMOTEVIEWS", Exported = false)]
    public class ShortcutsWidgetService : Android.Widget.RemoteViewsService
    {
        public override RemoteViewsService.IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            // Each request gets a new factory built on the application context, with the
            // requesting intent passed through unchanged.
            return new BatteryStatusXamarin.Droid.Adapters.ShortcutsWidgetProvider(Android.App.Application.Context, intent);
        }
    }
}
