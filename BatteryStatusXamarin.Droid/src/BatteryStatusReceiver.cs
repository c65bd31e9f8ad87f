/*
 * Reacts to boot, battery-changed and power connect/disconnect broadcasts. Boot actions come
 * through the manifest registration and, when time-dependent modes are on, reschedule modes and
 * tell ScheduledModeReceiver which mode should be active now. The battery and power actions are
 * registered at runtime by Start. Each logged battery change updates the optional IBattery target
 * and drives widget and status bar refresh plus drain, low and full notifications. The low and
 * full notifications keep sent flags and timestamps in the settings table, and later level, plug
 * and unplug events reset them. Every DbHelper call here runs under a lock on the shared
 * DbConnection.Connection.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;

using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Receivers;
using BatteryStatusXamarin.Droid.Services;
using BatteryStatusXamarin.Services;

using Shared.Helpers;
using Shared.Model;

#endregion

namespace BatteryStatusXamarin.Droid
{
    /// <summary>
    /// Only the boot actions are declared for the manifest, so an instance created from it never
    /// had Start called, keeps _started false and takes the boot branch in OnReceive.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.QUICKBOOT_POWERON", "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class BatteryStatusReceiver : BroadcastReceiver
    {
        // Live target for level, power source, charging state and health; null means OnReceive
        // skips those updates but still logs, redraws widgets and notifies.
        private IBattery _battery;
        // True only between a successful Start and Stop; it prevents double registration, guards
        // unregistering, and keeps runtime-registered instances out of the boot branch.
        private bool _started;

        // Calling again while started only swaps the battery target and returns true without
        // registering twice. RegisterReceiver returns the current sticky battery-changed intent; a
        // null result is returned as false and leaves _started false.
        public bool Start(IBattery battery = null)
        {
            _battery = battery;
            if (_started)
            {
                return true;
            }

            var filter = new IntentFilter(Intent.ActionBatteryChanged);
            filter.AddAction(Intent.ActionPowerConnected);
            filter.AddAction(Intent.ActionPowerDisconnected);
            var intent = Application.Context.RegisterReceiver(this, filter);
            if (intent == null)
            {
                return false;
            }

            _started = true;
            return true;
        }

        // Drops the live target but keeps the runtime registration, so logging, widgets and
        // notifications continue until Stop; a later Start call can supply a new target.
        public void PauseAppLiveUpdates()
        {
            _battery = null;
        }

        // Android throws when unregistering a receiver that is not registered, so the call is
        // skipped unless Start succeeded.
        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            Application.Context.UnregisterReceiver(this);
            _started = false;
        }

        // Each action section below tests intent.Action on its own and they run top to bottom; any
        // given action matches at most one section.
        public override void OnReceive(Context context, Intent intent)
        {
            #region TimedCustomModeBoot

            if (!_started)
            {
                // Starts BatteryStatusService on boot and, when TimeDependantModes is on, works
                // out which scheduled mode should be active at this moment.
                if (intent.Action.Equals(Intent.ActionBootCompleted) || intent.Action.Equals("android.intent.action.QUICKBOOT_POWERON") || intent.Action.Equals("com.htc.intent.action.QUICKBOOT_POWERON"))
                {
                    var batteryStatusService = new Intent(context, typeof(BatteryStatusService));
                    context.StartService(batteryStatusService);

                    bool timeDependantModes;
                    List<ScheduledCustomMode> scheduledCustomModes;

                    // Settings and modes are read under the lock and used after it is released, so
                    // the scheduling work below does not hold it.
                    lock (DbConnection.Connection)
                    {
                        timeDependantModes = DbHelper.GetSetting(DbConnection.Connection, "TimeDependantModes", false);

                        scheduledCustomModes = DbHelper.GetAllScheduledCustomModes(DbConnection.Connection);
                    }

                    if (timeDependantModes)
                    {
                        // All modes are rescheduled before the current-window check below decides
                        // the immediate mode.
                        ScheduledModesHelper.RescheduleAllModes(DbConnection.Connection, null, new AppInfo(), new SettingsService());

                        var customModeFound = false;

                        foreach (var cm in scheduledCustomModes)
                        {
                            // The parsed list is indexed Monday-first, matching dayOfWeekInt
                            // below.
                            cm.DaysOfWeekList = ScheduledCustomMode.ParseDayList(cm.DaysOfWeek);

                            DateTime todayDate = DateTime.Today;
                            // DayOfWeek counts from Sunday = 0; shifting by one and wrapping makes
                            // Monday 0. Sunday: (0 - 1) % 7 = -1, + 7 = 6, % 7 = 6; Monday: 1 - 1
                            // = 0.
                            var dayOfWeekInt = (((int)todayDate.DayOfWeek - 1) % 7 + 7) % 7; //Monday is 0, fix negative values

                            if (cm.DaysOfWeekList[dayOfWeekInt])
                            {
                                // Only the time-of-day parts of StartTime and EndTime are used,
                                // anchored to today.
                                var startsAt = todayDate + cm.StartTime.TimeOfDay;
                                var endsAt = todayDate + cm.EndTime.TimeOfDay;

                                //If the EndTime is actually 00:00 of the next day lets fix it
                                if (cm.EndTime.DayOfYear == 2)
                                {
                                    // Example: a mode from 22:00 to 00:00 stored with EndTime on
                                    // day two; at 23:00 endsAt would be today 00:00, already past,
                                    // so the extra day gives a window from today 22:00 to tomorrow
                                    // 00:00.
                                    endsAt = endsAt.AddDays(1);
                                }

                                // Start is inclusive, end exclusive. The first mode whose window
                                // covers now wins and the loop stops, so with overlapping
                                // schedules the order returned by GetAllScheduledCustomModes
                                // decides.
                                if (startsAt <= DateTime.Now && endsAt > DateTime.Now)
                                {
                                    //Send Intent to Start Custom Mode since it passed all the tests
                                    var si = new Intent(context, typeof(ScheduledModeReceiver));
                                    si.PutExtra("ModeId", cm.ModeId);
                                    si.PutExtra("IsItStart", true);
                                    context.SendBroadcast(si);

                                    customModeFound = true;
                                    break;
                                }
                            }
                        }
                        // Also sent when the mode list is empty or no mode is scheduled for today.
                        if (!customModeFound)
                        {
                            //Send Intent to Set Mode to Normal
                            var ei = new Intent(context, typeof(ScheduledModeReceiver));
                            ei.PutExtra("ModeId", 1);
                            ei.PutExtra("IsItStart", false);

                            context.SendBroadcast(ei);
                        }
                    }
                }
            }

            #endregion

            #region BatteryChanged

            if (intent.Action.Equals(Intent.ActionBatteryChanged))
            {
                // Values are read from the intent extras, logged, and then passed to the live
                // target, widgets, status bar and notifications.
                var level = BatteryInfo.GetMonitorLevel(intent);
                var powerSource = BatteryInfo.GetPowerSource(intent);
                var chargingState = BatteryInfo.GetChargingStateInternal(intent);
                var voltage = BatteryInfo.GetVoltage(intent);
                var temperature = BatteryInfo.GetTemperature(intent);
                var health = BatteryInfo.GetHealth(intent);

                // logEntry gates the whole-log append, widget and status bar refresh while on
                // external power, and every notification in this section.
                var logEntry = LogHelperDroid.AddEntry(context, level, (int)powerSource, (int)chargingState, voltage,
                    temperature, health, false);

                // Level is written on every change, but power source and charging state only when
                // they differ, so the flag records whether either one moved.
                if (_battery != null)
                {
                    _battery.Level = level;

                    var raisePowerSourceChanged = false;

                    if (_battery.PowerSource != powerSource)
                    {
                        _battery.PowerSource = powerSource;
                        raisePowerSourceChanged = true;
                    }

                    if (_battery.ChargingState != chargingState)
                    {
                        _battery.ChargingState = chargingState;
                        raisePowerSourceChanged = true;
                    }

                    // Health arrives as an int and is compared and stored through the
                    // BatteryHealth cast.
                    if ((int)_battery.Health != health)
                    {
                        _battery.Health = (BatteryHealth)health;
                    }

                    if (raisePowerSourceChanged)
                    {
                        // Example: on AC with state Full gives true; on Battery while the state
                        // reads Charging gives false. Charging is left as it was when neither
                        // source nor state changed.
                        _battery.Charging = _battery.PowerSource != PowerSource.Battery && (_battery.ChargingState == ChargingState.Charging || _battery.ChargingState == ChargingState.Full);
                    }
                }

                #region StatusBarWidgetIcon

                bool widget1X1Enabled, widget2X1Enabled, widget3X1Enabled;
                int statusBarIcon;
                bool showInStatusBar;

                // The widget flags are kept by the widget providers' OnEnabled and OnDisabled; the
                // status bar notification defaults to shown with icon setting 1.
                lock (DbConnection.Connection)
                {
                    widget1X1Enabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetSmallEnabled", false);
                    widget2X1Enabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetMediumEnabled", false);
                    widget3X1Enabled = DbHelper.GetSetting(DbConnection.Connection, "WidgetWideEnabled", false);
                    statusBarIcon = DbHelper.GetSetting(DbConnection.Connection, "StatusBarIcon", 1);
                    showInStatusBar = DbHelper.GetSetting(DbConnection.Connection, "NotificationStatusBar", true);
                }

                if (logEntry != null)
                {
                    LogHelper.AddEntryToWholeLog(logEntry);
                }

                // The condition reduces to powerSource == Battery || logEntry != null: on battery
                // the widgets and status bar refresh on every change, on external power only when
                // a log entry was produced.
                if (powerSource == PowerSource.Battery || (powerSource != PowerSource.Battery && logEntry != null))
                {
                    // Added check of changed level to prevent empty widget on boot (update repair)
                    if (widget1X1Enabled)
                    {
                        WidgetHelper.UpdateWidget(context, WidgetLayout.Layout1x1);
                    }

                    if (widget2X1Enabled)
                    {
                        WidgetHelper.UpdateWidget(context, WidgetLayout.Layout2x1);
                    }

                    if (widget3X1Enabled)
                    {
                        WidgetHelper.UpdateWidget(context, WidgetLayout.Layout3x1);
                    }
                    
                    if (showInStatusBar)
                    {
                        var powerSourceConnected = powerSource != PowerSource.Battery;
                        var notificationService = new NotificationService();
                        notificationService.StatusBarNotification(statusBarIcon, powerSourceConnected);
                    }
                }

                #endregion

                #region Notifications

                // A null log entry sends no notifications and leaves the sent flags untouched.
                if (logEntry != null)
                {
                    bool notifyBatteryDrain, notifyBatteryLow, notifyBatteryFull, notifyNightMode;
                    bool notificationBatteryLowSent, notifyWhenBatteryLowUntilPluggedIn, notificationBatteryFullSent, notifyWhenBatteryFullUntilUnplugged;
                    int referenceLevel, batteryLowThreshold;
                    DateTime notificationsNightModeStart, notificationsNightModeEnd;
                    DateTime notificationBatteryLowLast, notificationBatteryFullLast;

                    lock (DbConnection.Connection)
                    {
                        referenceLevel = DbHelper.GetSetting(DbConnection.Connection, "ReferenceLevelMax", 100);

                        #region Set NotificationSentFlags

                        // These resets run before the reads further down in the same lock, so the
                        // flags read below already reflect them. Example: with ReferenceLevelMax
                        // 80, level 79 clears the full flag so the next climb to 80 notifies
                        // again.
                        if (level < referenceLevel)
                        {
                            DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullSent", false);
                        }

                        // Any external power source clears the low flag, so the next discharge
                        // below the threshold notifies afresh.
                        if (powerSource != PowerSource.Battery) //BatteryChanged().powerSource is not on battery
                        {
                            DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowSent", false);
                        }

                        #endregion

                        notifyBatteryDrain = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryDischargingFast", true);
                        notifyBatteryLow = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryLow", true);
                        batteryLowThreshold = DbHelper.GetSetting(DbConnection.Connection, "LowBatteryThreshold", 25);
                        notificationBatteryLowSent = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryLowSent", false);
                        notifyWhenBatteryLowUntilPluggedIn = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryLowUntilPluggedIn", false);
                        notificationBatteryLowLast = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryLowLast", default(DateTime), true);
                        notifyBatteryFull = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryFull", true);
                        notificationBatteryFullSent = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryFullSent", false);
                        notifyWhenBatteryFullUntilUnplugged = DbHelper.GetSetting(DbConnection.Connection, "NotifyWhenBatteryFullTillUnplugged", false);
                        notificationBatteryFullLast = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryFullLast", default(DateTime), true);
                        notifyNightMode = DbHelper.GetSetting(DbConnection.Connection, "DisableNotificationsAtNight", false);
                        notificationsNightModeStart = DbHelper.GetSetting(DbConnection.Connection, "NotificationsNightModeStart", new DateTime(2013, 1, 1, 22, 0, 0), true);
                        notificationsNightModeEnd = DbHelper.GetSetting(DbConnection.Connection, "NotificationsNightModeEnd", new DateTime(2013, 1, 1, 7, 0, 0), true);
                    }

                    // Stays true unless the night window covers the current time; false suppresses
                    // drain, low and full notifications alike.
                    var ifNotifyIntervalsAre = true;

                    #region If Interval Check

                    if (notifyNightMode)
                    {
                        var night_Start = notificationsNightModeStart.TimeOfDay;
                        var night_End = notificationsNightModeEnd.TimeOfDay;
                        var now = DateTime.Now.TimeOfDay;

                        // Same-day window with both ends inclusive, e.g. 01:00 to 05:00 silences
                        // 03:00 but not 06:00.
                        if (night_Start <= night_End)
                        {
                            if (now >= night_Start && now <= night_End)
                            {
                                ifNotifyIntervalsAre = false;
                            }
                        }
                        else
                        {
                            // The window crosses midnight. With the defaults 22:00 and 07:00,
                            // 23:30 and 06:00 are silenced and 12:00 is not.
                            if (now >= night_Start || now <= night_End)
                            {
                                ifNotifyIntervalsAre = false;
                            }
                        }
                    }

                    #endregion

                    if (ifNotifyIntervalsAre)
                    {
                        #region NotifyBatteryDrain

                        // Requested on every logged change while on battery; unlike the low and
                        // full cases, no sent flag or interval is kept here.
                        if (notifyBatteryDrain && powerSource == PowerSource.Battery)
                        {
                            new NotificationService().NotificationBatteryDrain();
                        }

                        #endregion

                        #region NotifyBatteryLow

                        // Example with the default threshold 25: level 25 on battery qualifies,
                        // while level 26 or any external power does not.
                        if (notifyBatteryLow && level <= batteryLowThreshold && powerSource == PowerSource.Battery)
                        {
                            bool basicStartCondition;

                            // Once sent, it repeats only if NotifyWhenBatteryLowUntilPluggedIn is
                            // on and the last one is over 30 minutes old, e.g. a notice at 10:00
                            // can repeat only after 10:30.
                            if (notificationBatteryLowSent)
                            {
                                if (notifyWhenBatteryLowUntilPluggedIn && notificationBatteryLowLast < DateTime.Now.AddMinutes(-30))
                                {
                                    basicStartCondition = true;
                                }
                                else
                                {
                                    basicStartCondition = false;
                                }
                            }
                            else
                            {
                                basicStartCondition = true;
                            }

                            if (basicStartCondition)
                            {
                                // The flag and timestamp are stored after showing and feed the
                                // 30-minute repeat check; plugging in clears the flag.
                                new NotificationService().NotificationBatteryLow(level);
                                lock (DbConnection.Connection)
                                {
                                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowSent", true);
                                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowLast", DateTime.Now);
                                }
                            }
                        }

                        #endregion

                        #region NotifyBatteryFull

                        if (notifyBatteryFull)
                        {
                            //A device doesnt always send full 100 to us. It's a cutoff setting from the phone it seems. So check for this and also notify if the user has set the referenceLevel criteria lower then 100.
                            if ((level == 100 && chargingState == ChargingState.Full) || (referenceLevel < 100 && level >= referenceLevel))
                            {
                                // Example: ReferenceLevelMax 80 lets level 85 qualify before the
                                // state reads Full; with 100 it needs level 100 and state Full.
                                bool basicStartCondition;

                                // Never notifies while on battery. On external power the first
                                // notice is sent, and repeats follow the same 30-minute rule as
                                // the low case when NotifyWhenBatteryFullTillUnplugged is on.
                                if (powerSource != PowerSource.Battery) //BatteryChanged().powerSource is not on battery
                                {
                                    if (!notificationBatteryFullSent || (notifyWhenBatteryFullUntilUnplugged && notificationBatteryFullLast < DateTime.Now.AddMinutes(-30)))
                                    {
                                        basicStartCondition = true;
                                    }
                                    else
                                    {
                                        basicStartCondition = false;
                                    }
                                }
                                else
                                {
                                    basicStartCondition = false;
                                }

                                if (basicStartCondition)
                                {
                                    // Unplugging, or the level dropping below the reference,
                                    // clears the flag stored here.
                                    new NotificationService().NotificationBatteryFull(referenceLevel, level);
                                    lock (DbConnection.Connection)
                                    {
                                        DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullSent", true);
                                        DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullLast", DateTime.Now);
                                    }
                                }
                            }
                        }

                        #endregion
                    }
                }

                #endregion
            }

            #endregion

            #region Battery Disconnected

            // Unplugging clears the full flag and removes the full notification, then plays the
            // sound chosen by SoundFinishedChargingSelectedIndex.
            if (intent.Action.Equals(Intent.ActionPowerDisconnected))
            {
                var index = 0;
                lock (DbConnection.Connection)
                {
                    index = DbHelper.GetSetting(DbConnection.Connection, "SoundFinishedChargingSelectedIndex", 0);
                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryFullSent", false);
                }

                new NotificationService().RemoveBatteryFullNotification();

                // Index ranges: 0 or negative plays nothing, 1 plays the default notification
                // sound, 2 to 8 play a named sound if a name is found, and 9 and up speak a text.
                if (index > 1 && index < 9)
                {
                    var ms = new MediaService();
                    var name = ms.GetSoundName(index);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        ms.PlaySound(name);
                    }
                }
                else if (index == 1)
                {
                    new MediaService().PlayDefaultNotificationSound();
                }
                else if (index >= 9)
                {
                    var ms = new MediaService();
                    var text = ms.GetTextForVoice(index, NotificationType.FinishedCharging, 0, 0, 0);
                    ms.PlayVoice(text);
                }
            }

            #endregion

            #region Battery Connected

            // Plugging in clears the low flag and removes the low and drain notifications; the
            // sound follows the same index ranges as unplugging, read from
            // SoundStartedChargingSelectedIndex.
            if (intent.Action.Equals(Intent.ActionPowerConnected))
            {
                var index = 0;
                var openApp = false;
                lock (DbConnection.Connection)
                {
                    index = DbHelper.GetSetting(DbConnection.Connection, "SoundStartedChargingSelectedIndex", 0);
                    openApp = DbHelper.GetSetting(DbConnection.Connection, "OpenAppWhenPlugging", false);
                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryLowSent", false);
                }

                var notificationService = new NotificationService();
                notificationService.RemoveBatteryLowNotification();
                notificationService.RemoveBatteryDrainNotifications();

                if (index > 1 && index < 9)
                {
                    var ms = new MediaService();
                    var name = ms.GetSoundName(index);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        ms.PlaySound(name);
                    }
                }
                else if (index == 1)
                {
                    new MediaService().PlayDefaultNotificationSound();
                }
                else if (index >= 9)
                {
                    var ms = new MediaService();
                    var text = ms.GetTextForVoice(index, NotificationType.StartedCharging, 0, 0, 0);
                    ms.PlayVoice(text);
                }

                // NewTask is needed to start an activity from a receiver context, and SingleTop
                // reuses MainActivity if it is already on top; the openSource extra marks the
                // launch as coming from plugging in.
                if (openApp && !App.IsInForeground)
                {
                    var dialogIntent = new Intent(Application.Context, typeof(MainActivity));
                    dialogIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    dialogIntent.PutExtra("openSource", "plugIn");
                    context.StartActivity(dialogIntent);
                }
            }

            #endregion
        }
    }
}
