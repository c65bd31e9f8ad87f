/*
 * Drives the running app through DeviceState, which sends broadcasts, alarms, boots, widget
 * changes and screen changes, and through StartedApp. Results are read from the shared SQLite
 * settings and LogItem table, from notifications by id, and from the lines the device has shown.
 * In these tests notification 0 is the status bar icon, 1 the low alert, 2 the full alert and 3 or
 * above the drain alerts. Every test shares one database and one app instance. Tests therefore
 * reset the settings they depend on, for example through QuietAlertSettings, and WithLog and the
 * final lines of most tests put changed state back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Widget;
using Android.Net.Wifi;
using BatteryStatusXamarin;
using BatteryStatusXamarin.Droid;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.ViewModel;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using SQLite;
using Xunit;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// What Android does behind the screen, started from the device's event on the started app:
    /// battery broadcasts, setting changes, plugging, widgets, alarms, boot, pausing.
    /// </summary>
    public class BackgroundJobsTests
    {
        /// <summary>
        /// The helpers below lock on this shared connection around each use, so their reads and
        /// writes do not interleave with other code that locks on the same object.
        /// </summary>
        static SQLiteConnection Db => DbConnection.Connection;

        /// <summary>The device's battery changes (scale 100); the broadcasts it sends are handled.</summary>
        static void Battery(int level, int plugged = 0, int status = 3)
        {
            StartedApp.Start();
            Settle();
            DeviceState.SetBattery(level: level, plugged: plugged, status: status, scale: 100);
            DeviceState.RunUntilIdle();
            Settle();
        }

        /// <summary>
        /// The private flag of each dashboard refresh, read by reflection. The names must match the
        /// view models' fields, because GetField gives null for a missing name and Settle would
        /// then throw on its first call.
        /// </summary>
        static readonly (Func<object> Owner, FieldInfo Busy)[] Refreshes =
        {
            (() => App.Locator.Main, typeof(MainViewModel).GetField("_mainBatteryStatsInProgress", BindingFlags.NonPublic | BindingFlags.Instance)),
            (() => App.Locator.MainChart, typeof(MainChartViewModel).GetField("_calculateChartOnMainPageInProgress", BindingFlags.NonPublic | BindingFlags.Instance))
        };

        /// <summary>
        /// The dashboard computes on a worker thread and skips a refresh asked for while one runs, so a
        /// quick series of broadcasts waits for it as the seconds between a device's broadcasts do.
        /// </summary>
        static void Settle()
        {
            // The loop stops after 500 rounds, so a flag that stays set ends the wait instead of
            // hanging the test. The last RunUntilIdle drains the device once more after the wait.
            for (var i = 0; i < 500 && Refreshes.Any(r => (bool)r.Busy.GetValue(r.Owner())); i++)
                DeviceState.RunUntilIdle(10);
            DeviceState.RunUntilIdle();
        }

        static void Set(string name, object value)
        {
            lock (Db)
            {
                // The overload is chosen by runtime type. Anything other than bool, int or
                // DateTime is cast to string, so null is stored through the string overload and
                // any other type throws InvalidCastException.
                if (value is bool b) Db.SetSetting(name, b);
                else if (value is int i) Db.SetSetting(name, i);
                else if (value is DateTime d) Db.SetSetting(name, d);
                else Db.SetSetting(name, (string)value);
            }
        }

        /// <summary>
        /// A setting that is not stored reads as false.
        /// </summary>
        static bool Flag(string name) { lock (Db) return Db.GetSetting(name, false); }

        static int LogRows() { lock (Db) return Db.Table<LogItem>().Count(); }

        /// <summary>
        /// The newest row by Time. Single throws when the log is empty.
        /// </summary>
        static LogItem LastRow() { lock (Db) return Db.Query<LogItem>("select * from LogItem order by Time desc limit 1").Single(); }

        /// <summary>
        /// Null when nothing with that id is currently posted, which is how the tests check that an
        /// alert was removed.
        /// </summary>
        static Notification Posted(int id) => DeviceState.Notifications.TryGetValue(id, out var n) ? n : null;

        static List<string> ShownSince(int count) => DeviceState.Shown.Skip(count).ToList();

        /// <summary>Runs the action with the battery log holding only the given rows, then puts the log back.</summary>
        static void WithLog(IEnumerable<LogItem> rows, Action action)
        {
            StartedApp.Start();
            List<LogItem> kept;
            lock (Db)
            {
                // The current rows are kept here and written back in finally, so the log is
                // restored even when the action's assertions fail.
                kept = Db.Query<LogItem>("select * from LogItem");
                Db.DeleteAll<LogItem>();
                Db.InsertAll(rows);
            }
            // Reloading after each rewrite makes the app's loaded log match the table before the
            // action runs and again after the restore.
            LogHelperDroid.ReloadWholeLog();
            try { action(); }
            finally
            {
                lock (Db)
                {
                    Db.DeleteAll<LogItem>();
                    Db.InsertAll(kept);
                }
                LogHelperDroid.ReloadWholeLog();
                LogHelper.LoadWholeLog().Wait();
            }
        }

        /// <summary>On battery, from <paramref name="from"/> % down by 1 every <paramref name="stepMinutes"/>, the last <paramref name="endsAgo"/> minutes ago.</summary>
        static List<LogItem> Falling(int from, int to, double stepMinutes, double endsAgo)
        {
            var now = DateTime.UtcNow;
            // One row per percent from 'from' down to 'to'. For example, Falling(80, 73, 3.75,
            // 3.75) gives eight rows, from 80 % at 3.75 + 3.75 × 7 = 30 minutes ago down to 73 %
            // at 3.75 minutes ago.
            return Enumerable.Range(0, from - to + 1).Select(i => new LogItem
            {
                Time = now.AddMinutes(-endsAgo - stepMinutes * (from - to - i)),
                Percent = from - i,
                WifiOn = true,
                CellularOn = true,
                Network = ""
            }).ToList();
        }

        /// <summary>How many times the notification was posted since the device had shown <paramref name="since"/> lines.</summary>
        static int Alerts(int id, int since) => ShownSince(since).Count(l => l.StartsWith("[notification " + id + "] ") && !l.EndsWith("] removed"));

        /// <summary>
        /// Puts every alert setting to a known baseline, because settings persist in the shared
        /// database from test to test. Drain sensitivity index 1 is the 7 % drop, as the fast-drain
        /// test shows, and sound index 1 posts with NotificationDefaults.Sound, as the low-alert
        /// test shows.
        /// </summary>
        static void QuietAlertSettings()
        {
            Set("DisableNotificationsAtNight", false);
            foreach (var sound in new[] { "SoundBatteryLowSelectedIndex", "SoundBatteryFullSelectedIndex", "SoundBatteryDrainingSelectedIndex" })
                Set(sound, 1);
            Set("SoundStartedChargingSelectedIndex", 0);
            Set("SoundFinishedChargingSelectedIndex", 0);
            Set("NotifyWhenBatteryLow", true);
            Set("NotifyWhenBatteryLowUntilPluggedIn", false);
            Set("LowBatteryThreshold", 25);
            Set("NotifyWhenBatteryFull", true);
            Set("NotifyWhenBatteryFullTillUnplugged", false);
            Set("ReferenceLevelMax", 100);
            Set("NotifyWhenBatteryDischargingFast", true);
            Set("BatteryDischargingFastSensitivitySelectedIndex", 1);
            Set("OpenAppWhenPlugging", false);
        }

        [Fact]
        public void BatterySamplingLogsEachChangeOnceAndRefreshesTheDashboard()
        {
            // The dashboard follows the log while the app is on screen.
            StartedApp.Start();
            DeviceState.Launch(typeof(MainActivity));
            // Battery(61) only sets a level that differs from the next one, so the count taken
            // after it is the baseline for the rows this test adds.
            Battery(61);
            var rows = LogRows();

            Battery(58);
            Assert.Equal(rows + 1, LogRows());
            Assert.Equal(58, LastRow().Percent);
            Assert.Equal("58%", App.Locator.Main.StatsPercentLeft);

            // The same level and state as the last row adds no row.
            Battery(58);
            Assert.Equal(rows + 1, LogRows());

            // Plugging in at the same level adds a row with PowerSource 2 (USB) and ChargingState
            // 1.
            Battery(58, plugged: 2, status: 2);
            Assert.Equal(rows + 2, LogRows());
            Assert.Equal((2, 1), (LastRow().PowerSource, LastRow().ChargingState));

            // Settings the log keeps a flag of: a row only when the flag differs from the last row.
            var wifi = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            var wifiWasOn = wifi.IsWifiEnabled;
            StartedApp.Run(() => wifi.SetWifiEnabled(!wifiWasOn));
            Assert.Equal(rows + 3, LogRows());
            Assert.Equal(!wifiWasOn, LastRow().WifiOn);
            // Setting Wi-Fi to the state it already has adds no row. Turning it back adds one.
            StartedApp.Run(() => wifi.SetWifiEnabled(!wifiWasOn));
            Assert.Equal(rows + 3, LogRows());
            StartedApp.Run(() => wifi.SetWifiEnabled(wifiWasOn));
            Assert.Equal(rows + 4, LogRows());

            var bluetoothWasOn = BluetoothAdapter.DefaultAdapter.IsEnabled;
            StartedApp.Run(() => { if (bluetoothWasOn) BluetoothAdapter.DefaultAdapter.Disable(); else BluetoothAdapter.DefaultAdapter.Enable(); });
            Assert.Equal((rows + 5, !bluetoothWasOn), (LogRows(), LastRow().BluetoothOn));
            StartedApp.Run(() => DeviceState.PutSetting("secure", "location_mode", "0"));
            Assert.Equal((rows + 6, false), (LogRows(), LastRow().LocationOn));
            // The screen timeout is not a flag the log keeps, so changing it adds no row.
            StartedApp.Run(() => DeviceState.PutSetting("system", "screen_off_timeout", "60000"));
            Assert.Equal(rows + 6, LogRows());
            // Location and Bluetooth go back to their earlier states, and each change adds a row:
            // rows + 8 in all.
            StartedApp.Run(() => DeviceState.PutSetting("secure", "location_mode", "3"));
            StartedApp.Run(() => { if (bluetoothWasOn) BluetoothAdapter.DefaultAdapter.Enable(); else BluetoothAdapter.DefaultAdapter.Disable(); });
            Assert.Equal(rows + 8, LogRows());
        }

        [Fact]
        public void AlertsFollowTheBatteryAndTheirSettings()
        {
            Battery(50);
            QuietAlertSettings();
            Set("NotificationBatteryLowSent", false);
            Set("StatusBarIcon", 1);
            Set("NotificationStatusBar", true);
            // With the last drain alert two hours ago, the 35-minute limit on readings does not
            // cut into the fast-drain log below.
            Set("NotificationBatteryDrainLast", DateTime.Now.AddHours(-2));

            // Fast drain: 80 % to 73 % over the last 30 minutes, then 72 %.
            WithLog(Falling(80, 73, 3.75, 3.75), () =>
            {
                Battery(72);
                // Drain alerts take ids from 3 up, so the newest one with the drain title is
                // searched for there.
                var drain = DeviceState.Notifications.Where(n => n.Key >= 3).Select(n => n.Value).LastOrDefault(n => n.Title == AppResources.ToastTitleBatteryDrain);
                Assert.NotNull(drain);
                Assert.Equal("Draining", drain.IconName);
                Assert.Equal("ic_status_bar_72", Posted(0).IconName);
            });

            // 24 is below the threshold of 25 set by QuietAlertSettings.
            Battery(24);
            Assert.Equal(AppResources.ToastTitleBatteryLow, Posted(1).Title);
            Assert.Equal(string.Format(AppResources.BatteryLowMessage, 24), Posted(1).Text);
            Assert.Equal("LowBattery", Posted(1).IconName);

            Set("StatusBarIcon", 2);
            // A full charge on AC removes the low alert and every drain alert, and posts the full
            // alert. The icon name shows status bar style 2 with the charging level.
            Battery(100, plugged: 1, status: 5);
            Assert.Null(Posted(1));
            Assert.DoesNotContain(DeviceState.Notifications.Keys, id => id >= 3);
            Assert.Equal(AppResources.ToastTitleBatteryFull, Posted(2).Title);
            Assert.Equal("full", Posted(2).IconName);
            Assert.Equal("ic_status_bar_2_charging_100", Posted(0).IconName);
            Set("StatusBarIcon", 1);
        }

        [Fact]
        public void PluggingInAndOutClearsAndRearmsAlertsPlaysTheSoundsAndOpensTheApp()
        {
            // Battery(20) comes before QuietAlertSettings, so the threshold of 25 is in place when
            // the level drops to 19.
            Battery(20);
            QuietAlertSettings();
            Set("SoundStartedChargingSelectedIndex", 4);
            Set("SoundFinishedChargingSelectedIndex", 10);
            Set("NotificationBatteryLowSent", false);
            Battery(19);
            Assert.NotNull(Posted(1));

            // The app opens on plugging in only when OpenAppWhenPlugging is set.
            DeviceState.Home();
            // Plugging in while OpenAppWhenPlugging is off must leave the app in the background.
            Battery(19, plugged: 2, status: 2);
            Battery(19);
            Assert.False(App.IsInForeground);
            Set("OpenAppWhenPlugging", true);
            DeviceState.Launch(typeof(MainActivity));
            // The shortcuts panel is opened before leaving the app, so the later asserts show that
            // plugging in closes it and selects the main page.
            StartedApp.Run(() => App.Locator.Main.ShowShortcutsFullPanelCmd.Execute(null));
            DeviceState.Home();
            // Unplugging re-armed the low alert, so 18 % alerts again.
            Battery(18);
            Assert.NotNull(Posted(1));
            var shown = DeviceState.Shown.Count;
            // Plugging in clears the low alert and its flag. The started-charging sound at index 4
            // plays as "sound3", and the app comes to the foreground.
            Battery(40, plugged: 1, status: 2);
            Assert.Null(Posted(1));
            Assert.False(Flag("NotificationBatteryLowSent"));
            Assert.Contains("[sound] sound3", ShownSince(shown));
            Assert.True(App.IsInForeground);
            Assert.IsType<MainActivity>(DeviceState.Foreground);
            Assert.False(App.Locator.Main.ShortcutsFullPanelIsVisible);
            Assert.Equal(MenuType.MainPage, App.Locator.NavigationBar.SelectedPageItem.MenuType);

            Set("NotificationBatteryFullSent", false);
            Battery(100, plugged: 1, status: 5);
            Assert.NotNull(Posted(2));
            shown = DeviceState.Shown.Count;
            // Unplugging at full clears the full alert and its flag, and sound index 10 speaks the
            // finished-charging label.
            Battery(100, plugged: 0, status: 3);
            Assert.Null(Posted(2));
            Assert.False(Flag("NotificationBatteryFullSent"));
            Assert.Contains("[speech] " + AppResources.SoundLabelFinishedCharging2, ShownSince(shown));
            Set("OpenAppWhenPlugging", false);
        }

        /// <summary>
        /// The colour of the last fill drawn into the bitmap set on that view, as "#aarrggbb".
        /// </summary>
        static string Fill(DeviceState.Widget widget, int viewId) => ((Bitmap)widget.Views.Get(viewId, "bitmap")).Fills.Last().Color.ToString();

        [Fact]
        public void BatteryWidgetsShowTheLevelTimeLeftAndTheChosenColours()
        {
            Battery(66);
            StartedApp.Run(() =>
            {
                var widgetSettings = App.Locator.SettingsWidget;
                widgetSettings.BackgroundColorSelectedItem = "#2196f3";
                // 50 % opacity gives alpha 0x7f (127 of 255), so the background below reads
                // "#7f2196f3".
                widgetSettings.BackgroundOpacity = 50;
                widgetSettings.FillColorSelectedIndex = 1;
                StartedApp.DefaultSettings();
            });

            // 76 % two hours ago, 1 % less every 10 minutes: 6 % an hour, so 10 h 40 min left at 64 %.
            WithLog(Falling(76, 65, 10, 10), () =>
            {
                Battery(64);
                var widgets = new[] { typeof(BatteryStatusWidgetSmall), typeof(BatteryStatusWidgetMedium), typeof(BatteryStatusWidgetWide) }
                    .Select(DeviceState.AddWidget).ToList();
                DeviceState.RunUntilIdle();
                // Adding each kind of widget sets its enabled flag.
                Assert.True(Flag("WidgetSmallEnabled") && Flag("WidgetMediumEnabled") && Flag("WidgetWideEnabled"));
                foreach (var widget in widgets)
                {
                    Assert.Equal("64%", widget.Views.GetText(Resource.Id.widgetBatteryLevel));
                    Assert.Equal("#7f2196f3", Fill(widget, Resource.Id.widget_background));
                    Assert.Equal("#ffffc83d", Fill(widget, Resource.Id.widget_battery));
                }
                // Only the small widget shows the time left as first letters, and only the wide
                // one shows the label.
                Assert.Equal("10" + AppResources.HourFirstLetter + ", 40" + AppResources.MinuteFirstLetter, widgets[0].Views.GetText(Resource.Id.widgetBatteryTimeLeft));
                Assert.Equal(AppResources.StatsTimeLeft, widgets[2].Views.GetText(Resource.Id.widgetBatteryTimeLeftLabel));

                Battery(30);
                Assert.All(widgets, w => Assert.Equal("30%", w.Views.GetText(Resource.Id.widgetBatteryLevel)));
                // At 30 % the battery fill shows a different colour from the one shown at 64 %.
                Assert.All(widgets, w => Assert.Equal("#ffe5373d", Fill(w, Resource.Id.widget_battery)));

                // A tap opens the app.
                DeviceState.Home();
                StartedApp.Run(() => widgets[0].Click(Resource.Id.widget_view));
                Assert.IsType<MainActivity>(DeviceState.Foreground);
                Assert.True(App.IsInForeground);

                foreach (var widget in widgets)
                    DeviceState.RemoveWidget(widget.Id);
                DeviceState.RunUntilIdle();
                // Removing the last widget of each kind clears its flag.
                Assert.False(Flag("WidgetSmallEnabled") || Flag("WidgetMediumEnabled") || Flag("WidgetWideEnabled"));
            });
        }

        [Fact]
        public void WidgetTrickleTimeCountsDownWhileTrickling()
        {
            // An earlier 40-minute trickle at 100 % on AC, and trickling again for 10 minutes now: 30 minutes are left.
            var now = DateTime.UtcNow;
            // All rows are at 100 % on AC. The ChargingState 1 row at 600 minutes ago and the
            // state 2 row at 560 minutes ago make a 40-minute span, and the state 1 row 10 minutes
            // ago starts the current one. 40 − 10 = 30 minutes = 0.5 h, compared to two decimal
            // places.
            WithLog(new[] { (600, 1), (560, 2), (10, 1) }.Select(r => new LogItem { Time = now.AddMinutes(-r.Item1), Percent = 100, PowerSource = 1, ChargingState = r.Item2, Network = "" }),
                () => Assert.Equal(0.5, StatsHelperDroid.GetTrickleChargingTime(1), 2));
        }

        static void TapShortcut(Android.App.Activity configuration, SettingShortcut id)
        {
            var grid = configuration.FindViewById<ViewGroup>(Resource.Id.widget_settings_shortcuts_grid_bottom);
            // First throws when no child's Tag names that shortcut.
            var item = Enumerable.Range(0, grid.ChildCount).Select(grid.GetChildAt).First(v => v.Tag.ToString() == id.ToString());
            StartedApp.Run(() => item.PerformClick());
        }

        static int Cell(DeviceState.Widget widget, SettingShortcut id) =>
            widget.Cells.ToList().FindIndex(c => ((Intent)c.Values.First(v => v.Key.Key == "fillIn").Value).GetStringExtra("shortcutitem") == id.ToString());

        [Fact]
        public void ShortcutsWidgetKeepsTheChosenShortcutsAndATapTogglesOrOpensThem()
        {
            StartedApp.Start();
            var widget = DeviceState.AddWidget(typeof(BatteryStatusWidgetShortcuts));
            DeviceState.RunUntilIdle();
            // Adding a shortcuts widget opens its configuration activity, and the OK tap below
            // must return Result.Ok and go back to MainActivity.
            var configuration = Assert.IsType<SettingsShortcutsWidgetConfigurationActivity>(DeviceState.Foreground);
            TapShortcut(configuration, SettingShortcut.Sound);
            TapShortcut(configuration, SettingShortcut.Wifi);
            configuration.FindViewById<CheckBox>(Resource.Id.widget_settings_titile1_checkbox).Checked = true;
            StartedApp.Run(() => configuration.FindViewById(Resource.Id.widget_settings_ok).PerformClick());
            Assert.Equal(Result.Ok, configuration.ResultCode);
            Assert.IsType<MainActivity>(DeviceState.Foreground);

            Assert.Equal(2, widget.Cells.Count);
            Assert.Contains(widget.Cells, c => c.GetText(Resource.Id.shortcutwitget_label) == AppResources.ShortcutSound);

            var audio = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
            audio.RingerMode = RingerMode.Normal;
            DeviceState.RunUntilIdle();
            // Tapping the sound shortcut turns the ringer from Normal to Vibrate and redraws its
            // icon.
            StartedApp.Run(() => widget.ClickCell(Cell(widget, SettingShortcut.Sound)));
            Assert.Equal(RingerMode.Vibrate, audio.RingerMode);
            Assert.Contains(widget.Cells, c => c.Get(Resource.Id.shortcutwitget_icon, "image") is int icon && icon == Resource.Drawable.ic_sound_vibrate_white);

            var opened = DeviceState.ShownIntents.Count;
            StartedApp.Run(() => widget.ClickCell(Cell(widget, SettingShortcut.Wifi)));
            // The Wi-Fi shortcut opens the Wi-Fi settings screen, and it must be the only intent
            // shown after the tap.
            Assert.Equal(Android.Provider.Settings.ActionWifiSettings, DeviceState.ShownIntents.Skip(opened).Single().Action);

            // Removing one of two keeps the widget enabled; removing the last clears it.
            var other = DeviceState.AddWidget(typeof(BatteryStatusWidgetShortcuts));
            // The second widget opens its configuration activity again, and Back dismisses it.
            StartedApp.Back();
            DeviceState.RemoveWidget(widget.Id);
            DeviceState.RunUntilIdle();
            Assert.True(Flag("WidgetShortcutsEnabled"));
            DeviceState.RemoveWidget(other.Id);
            DeviceState.RunUntilIdle();
            Assert.False(Flag("WidgetShortcutsEnabled"));
            // The ringer goes back to Normal for the tests that follow.
            audio.RingerMode = RingerMode.Normal;
            DeviceState.RunUntilIdle();
        }

        /// <summary>Deletes every schedule as the custom modes page does.</summary>
        static void ClearSchedules()
        {
            var modes = App.Locator.CustomModes;
            StartedApp.Run(() =>
            {
                modes.LoadModes();
                modes.ScheduledModeList = ScheduledModesHelper.LoadScheduledModes(Db, modes.CustomModeList, new AppInfo());
                // The ids are copied first, so the loop does not run over a list the delete
                // command may change.
                foreach (var id in modes.ScheduledModeList.Select(s => s.Id).ToList())
                    modes.DeleteScheduledModeCmd.Execute(id);
            });
        }

        /// <summary>Saves a schedule for all days as the custom modes page does, in place of any other.</summary>
        static void Schedule(TimeSpan start, TimeSpan end, int modeId)
        {
            ClearSchedules();
            var modes = App.Locator.CustomModes;
            StartedApp.Run(() =>
            {
                modes.InitializeSchedulingMode();
                modes.DayOfWeekSelected = Enumerable.Repeat(true, 7).ToList();
                modes.ScheduledModeStart = start;
                modes.ScheduledModeEnd = end;
                // FindIndex gives −1 when no mode has that id.
                modes.ModeToScheduleSelectedIndex = modes.CustomModeList.ToList().FindIndex(m => m.Id == modeId);
                modes.SaveScheduledModeCmd.Execute(null);
            });
        }

        /// <summary>
        /// Single throws unless exactly one mode is enabled, so the asserts that use this also
        /// check that.
        /// </summary>
        static int EnabledMode() { lock (Db) return DbHelper.GetAllCustomModes(Db).Single(m => m.IsEnabled).Id; }

        /// <summary>
        /// Android's ringer codes: 0 is silent, 1 vibrate and 2 normal. The screen timeout is in
        /// milliseconds.
        /// </summary>
        static int Ringer => Android.Provider.Settings.Global.GetInt(Application.Context.ContentResolver, "mode_ringer");
        static int SleepTimeout => Android.Provider.Settings.System.GetInt(Application.Context.ContentResolver, "screen_off_timeout");

        [Fact]
        public void ScheduledAlarmsApplyTheModeAndTheFallbackModeAtTheEnd()
        {
            StartedApp.Start();
            DeviceState.CanWriteSettings = true;
            Set("FallbackModeId", 3);
            var now = DateTime.Now;
            // The current time rounded down to the minute, plus two hours. The window is therefore
            // still ahead when the alarms are set, so the earliest trigger is its start.
            var startsAt = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddHours(2);

            Schedule(startsAt.TimeOfDay, startsAt.AddHours(1).TimeOfDay, 2);
            var alarms = DeviceState.Alarms.Where(a => a.Operation.Intent.GetIntExtra("ModeId", 0) == 2).ToList();
            // Seven days, each with a start alarm and an end alarm, give 14 alarms, each repeating
            // weekly.
            Assert.Equal(14, alarms.Count);
            Assert.Equal(new DateTimeOffset(startsAt).ToUnixTimeMilliseconds(), alarms.Min(a => a.TriggerAtMillis));
            Assert.All(alarms, a => Assert.Equal(7 * AlarmManager.IntervalDay, a.IntervalMillis));

            // Quiet (2) at the start, also with no mode enabled: vibrate, 30 s, automatic brightness.
            lock (Db) foreach (var mode in DbHelper.GetAllCustomModes(Db)) { mode.IsEnabled = false; DbHelper.UpdateCustomMode(Db, mode); }
            DeviceState.FireDueAlarms(startsAt.AddSeconds(30));
            DeviceState.RunUntilIdle();
            Assert.Equal((1, 30000, 2), (Ringer, SleepTimeout, EnabledMode()));

            // Night (3), the fallback mode, at the end: ringer on, 15 s, sync off.
            DeviceState.FireDueAlarms(startsAt.AddHours(1).AddSeconds(30));
            DeviceState.RunUntilIdle();
            Assert.Equal((2, 15000, 3), (Ringer, SleepTimeout, EnabledMode()));
            Assert.False(ContentResolver.MasterSyncAutomatically);
            ContentResolver.MasterSyncAutomatically = true;
            ClearSchedules();
        }

        [Fact]
        public void BootStartsTheServiceReschedulesAndAppliesTheModeOfNow()
        {
            StartedApp.Start();
            DeviceState.CanWriteSettings = true;
            Set("FallbackModeId", 1);
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = true);
            // A schedule for the half day of now (00:00-12:00 or 12:00-24:00), and one for the other half.
            var half = DateTime.Now.Hour < 12 ? TimeSpan.Zero : TimeSpan.FromHours(12);
            Schedule(half, TimeSpan.FromHours(12) - half, 2);
            StartedApp.Run(() => ((AudioManager)Application.Context.GetSystemService(Context.AudioService)).RingerMode = RingerMode.Normal);

            // Booting must start the service, set all 14 alarms again and apply mode 2, because
            // its window covers now.
            DeviceState.Boot();
            DeviceState.RunUntilIdle();
            Assert.Contains(typeof(BatteryStatusService), DeviceState.RunningServices);
            Assert.Equal(14, DeviceState.Alarms.Count(a => a.Operation.Intent.GetIntExtra("ModeId", 0) == 2));
            Assert.Equal((1, 30000, 2), (Ringer, SleepTimeout, EnabledMode()));

            // No schedule active now: the fallback mode.
            Schedule(TimeSpan.FromHours(16) - half, TimeSpan.FromHours(17) - half, 2);
            Set("FallbackModeId", 3);
            DeviceState.Boot();
            DeviceState.RunUntilIdle();
            Assert.Equal((2, 15000, 3), (Ringer, SleepTimeout, EnabledMode()));
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = false);
            ContentResolver.MasterSyncAutomatically = true;
            ClearSchedules();
        }

        [Fact]
        public void FlashlightGoesOffWhenTheAppPausesByItsSettings()
        {
            StartedApp.Run(() => App.Locator.SettingsGeneral.FlashlightOffOnExit = true);
            StartedApp.Run(() => App.Locator.SettingsGeneral.FlashlightOffOnLock = false);

            // Leaving the app with the screen on.
            DeviceState.Launch(typeof(MainActivity));
            StartedApp.Run(() => App.Locator.Main.ShortcutCmd.Execute(SettingShortcut.Flashlight));
            Assert.True(DeviceState.TorchOn);
            DeviceState.Home();
            DeviceState.RunUntilIdle();
            Assert.False(DeviceState.TorchOn);

            // Locking the screen keeps it on unless FlashlightOffOnLock.
            DeviceState.Launch(typeof(MainActivity));
            StartedApp.Run(() => App.Locator.Main.ShortcutCmd.Execute(SettingShortcut.Flashlight));
            // With the screen off, the home press counts as a lock, and FlashlightOffOnLock is
            // still false.
            DeviceState.ScreenOn = false;
            DeviceState.Home();
            DeviceState.RunUntilIdle();
            Assert.True(DeviceState.TorchOn);
            StartedApp.Run(() => App.Locator.SettingsGeneral.FlashlightOffOnLock = true);
            DeviceState.Launch(typeof(MainActivity));
            DeviceState.Home();
            DeviceState.RunUntilIdle();
            Assert.False(DeviceState.TorchOn);

            // The screen, the setting and the foreground app are put back for the tests that
            // follow.
            DeviceState.ScreenOn = true;
            StartedApp.Run(() => App.Locator.SettingsGeneral.FlashlightOffOnLock = false);
            DeviceState.Launch(typeof(MainActivity));
            DeviceState.RunUntilIdle();
        }

        // ---------- the rules the alerts rest on ----------

        [Fact]
        public void LowAlertAtTheThresholdOncePerDischargeAndAgainAfter30MinutesUntilPluggedIn()
        {
            Battery(60);
            QuietAlertSettings();
            Set("LowBatteryThreshold", 30);
            Set("SoundBatteryLowSelectedIndex", 4);
            Set("NotificationBatteryLowSent", false);
            var shown = DeviceState.Shown.Count;

            // 31 is above the threshold of 30 and 30 is at it, so the alert starts at the
            // threshold itself. Sound index 4 gives the sound3 resource.
            Battery(31);
            Assert.Equal(0, Alerts(1, shown));
            Battery(30);
            Assert.Equal(1, Alerts(1, shown));
            Assert.Equal("android.resource://" + Application.Context.PackageName + "/" + Resource.Raw.sound3, Posted(1).Sound.ToString());
            Set("SoundBatteryLowSelectedIndex", 1);
            // Once per discharge: 29 % adds no second alert.
            Battery(29);
            Assert.Equal(1, Alerts(1, shown));

            Set("NotifyWhenBatteryLowUntilPluggedIn", true);
            // With repeats on, a last alert 29 minutes ago holds the next one back, while 31
            // minutes ago lets 27 % alert again, with the default sound of index 1.
            Set("NotificationBatteryLowLast", DateTime.Now.AddMinutes(-29));
            Battery(28);
            Assert.Equal(1, Alerts(1, shown));
            Set("NotificationBatteryLowLast", DateTime.Now.AddMinutes(-31));
            Battery(27);
            Assert.Equal(2, Alerts(1, shown));
            Assert.Equal(NotificationDefaults.Sound, Posted(1).Defaults);

            // Plugging in re-arms it: the next discharge alerts at once.
            Set("NotifyWhenBatteryLowUntilPluggedIn", false);
            Set("SoundBatteryLowSelectedIndex", 9);
            // Plugging in re-arms the alert, so 26 % alerts at once, and sound index 9 speaks the
            // alert title.
            Battery(27, plugged: 2, status: 2);
            Battery(26);
            Assert.Equal(3, Alerts(1, shown));
            Assert.Contains("[speech] " + AppResources.ToastTitleBatteryLow, ShownSince(shown));
        }

        [Fact]
        public void FullAlertOnTheChargerAtTheReferenceLevelOnceAndAgainAfter30MinutesTillUnplugged()
        {
            Battery(70, plugged: 1, status: 2);
            QuietAlertSettings();
            var shown = DeviceState.Shown.Count;

            // At 100 % only the Full state counts.
            Battery(100, plugged: 1, status: 2);
            Assert.Equal(0, Alerts(2, shown));
            Battery(100, plugged: 1, status: 5);
            Assert.Equal((1, AppResources.ToastTitleBatteryFull), (Alerts(2, shown), Posted(2).Title));

            // A reference level below 100: from that level on, re-armed below it.
            Set("ReferenceLevelMax", 80);
            Battery(79, plugged: 1, status: 2);
            // 79 % is below the reference level of 80, which leaves the full alert re-armed.
            Assert.False(Flag("NotificationBatteryFullSent"));
            Battery(80, plugged: 1, status: 2);
            Assert.Equal(2, Alerts(2, shown));
            // The title is UnplugNow without its last character.
            Assert.Equal(AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1), Posted(2).Title);
            Assert.Equal(string.Format(AppResources.BatteryEndChargeNotification, 80), Posted(2).Text);
            // 81 % adds no alert, because the alert was already sent at 80 %.
            Battery(81, plugged: 1, status: 2);
            Assert.Equal(2, Alerts(2, shown));

            // With repeats on and the last alert 31 minutes ago, 82 % alerts a third time.
            Set("NotifyWhenBatteryFullTillUnplugged", true);
            Set("NotificationBatteryFullLast", DateTime.Now.AddMinutes(-31));
            Battery(82, plugged: 1, status: 2);
            Assert.Equal(3, Alerts(2, shown));

            // Never on battery.
            Set("NotificationBatteryFullLast", DateTime.Now.AddMinutes(-31));
            // Unplugging removes the full alert, and on battery it is never posted, even with the
            // last alert 31 minutes ago.
            Battery(85);
            Assert.Equal(3, Alerts(2, shown));
            Assert.Null(Posted(2));
            Set("ReferenceLevelMax", 100);
            Set("NotifyWhenBatteryFullTillUnplugged", false);
        }

        static (int Percent, double Minutes) Drain(DateTime from, double sensitivity)
        {
            // BatteryDrain gives the percent dropped and the time it took. The minutes are rounded
            // to two decimals so the asserts can compare exact values.
            var drain = new NotificationService().BatteryDrain(from, sensitivity);
            return (drain.Item1, Math.Round(drain.Item2.TotalMinutes, 2));
        }

        [Fact]
        public void FastDrainIsTheChosenDropWithin35MinutesSinceTheLastDrainAlert()
        {
            // 80 % to 72 % in 30 minutes: sensitivities 10, 7 and 3 (indexes 0, 1, 2).
            var readings = Falling(80, 72, 3.75, 0);
            WithLog(readings, () =>
            {
                // Sensitivity 10 is never reached, and the result covers the whole log: 8 % in 30
                // minutes.
                Assert.Equal((8, 30.0), Drain(DateTime.MinValue, 10));
                // Sensitivity 7 counts from 79 % at 7 × 3.75 = 26.25 minutes ago, and sensitivity
                // 3 from 75 % at 3 × 3.75 = 11.25 minutes ago.
                Assert.Equal((7, 26.25), Drain(DateTime.MinValue, 7));
                Assert.Equal((3, 11.25), Drain(DateTime.MinValue, 3));
                // Only readings since the last drain alert count.
                Assert.Equal((4, 15.0), Drain(readings[4].Time.ToLocalTime(), 7));
            });

            // 80 % to 72 % in 60 minutes: the drop counts from 30 minutes back, the time from the oldest reading.
            WithLog(Falling(80, 72, 7.5, 0), () => Assert.Equal((4, 60.0), Drain(DateTime.MinValue, 10)));
        }

        /// <summary>
        /// Wraps any time into the range from 0 up to 24 h. C#'s % keeps the sign, so a day is
        /// added before the second %. For example, 00:30 − 1 h = −00:30 gives 23:30.
        /// </summary>
        static TimeSpan Clock(TimeSpan time) => TimeSpan.FromTicks((time.Ticks % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);

        [Fact]
        public void NightQuietHoursHoldAlertsInsideTheirWindowAlsoPastMidnight()
        {
            Battery(60);
            QuietAlertSettings();
            Set("LowBatteryThreshold", 50);
            Set("DisableNotificationsAtNight", true);
            var now = DateTime.Now.TimeOfDay;
            var minute = TimeSpan.FromMinutes(1);
            var hour = TimeSpan.FromHours(1);
            // The level falls by one in each case, and every level is below the threshold of 50,
            // so each case could alert.
            var level = 45;
            // The cases are: a window around now (held), a window starting a minute from now
            // (sent), a window from a minute ago to two minutes ago that wraps past midnight and
            // covers almost the whole day (held), and a wrapping window that leaves out only the
            // two minutes around now (sent).
            foreach (var (start, end, held) in new[]
            {
                (now - hour, now + hour, true),
                (now + minute, now + hour, false),
                (now - minute, now - 2 * minute, true),
                (now + minute, now - minute, false)
            })
            {
                // Stored as the notification settings page stores the times it is given.
                Set("NotificationsNightModeStart", new DateTime(2015, 1, 1) + Clock(start));
                Set("NotificationsNightModeEnd", new DateTime(2015, 1, 1) + Clock(end));
                // The sent flag is cleared in each case, so each case is judged on its own.
                Set("NotificationBatteryLowSent", false);
                var shown = DeviceState.Shown.Count;
                Battery(level--);
                Assert.Equal(held ? 0 : 1, Alerts(1, shown));
            }
            Set("DisableNotificationsAtNight", false);
        }
    }
}
