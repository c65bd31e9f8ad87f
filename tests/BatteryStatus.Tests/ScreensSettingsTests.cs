/*
 * Exercises the custom modes, settings, feedback, go-pro and about screens of the started app
 * through the entry points a user reaches: drawer selection, tap recognizers, button clicks and
 * bound controls. The helpers at the top open a page by setting the navigation bar's selected item
 * and find controls by type and position under a root. They fire taps and clicks inside
 * StartedApp.Run. Each test then checks the effects in settings stored through DbHelper and in
 * what DeviceState recorded: alerts, intents, alarms, notifications and system settings. All tests
 * share one app and one database, so they snapshot counts or values before acting, undo much of
 * what they changed, and mostly finish on the main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages;
using BatteryStatusXamarin.Pages.Controls;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using Xamarin.Forms;
using Xunit;
using static BatteryStatus.Tests.StartedApp;
using Switch = Xamarin.Forms.Switch;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// The custom modes, settings, feedback, go-pro and about screens, driven on the started
    /// app the way their XAML wires them: drawer selection, commands, bound properties, tap handlers.
    /// </summary>
    public class ScreensSettingsTests
    {
        // ---------- driving the UI ----------

        static void Ready()
        {
            // Waits until the navigation bar has a view, because Open drives navigation by setting
            // that bar's selected item.
            StartedApp.Start();
            WaitFor(() => App.Locator.NavigationBar.View != null);
        }

        /// <summary>
        /// Navigation goes through the drawer's selected item, just as the menu does. The page
        /// returned is whatever sits on top afterwards, so callers assert its type themselves.
        /// </summary>
        static Page Open(MenuType type)
        {
            // Asking for the main page while it is already selected skips the detour and
            // re-selects it directly, which also ends the recursion.
            Ready();
            // Tapping the item already selected does nothing, so a test that left its page open is left first.
            if (App.Locator.NavigationBar.SelectedPageItem.MenuType == type && type != MenuType.MainPage)
                Open(MenuType.MainPage);
            // First throws if no menu item has this type.
            StartedApp.Run(() => App.Locator.NavigationBar.SelectedPageItem = App.Locator.NavigationBar.MenuItems.First(m => m.MenuType == type));
            return Top();
        }

        // The elements below root, parents first.
        static IEnumerable<T> All<T>(Element root) => StartedApp.All(root).Skip(1).OfType<T>();

        /// <summary>
        /// Searches the view and then its descendants, parents first, and fires the first
        /// TapGestureRecognizer it finds, with the view itself as sender. A recognizer on the view
        /// wins over one on a child, and First throws when none exists.
        /// </summary>
        static void Tap(View view) => StartedApp.Run(() => StartedApp.All(view).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>
        /// Going through IButtonController.SendClicked raises the button's Clicked event and
        /// Command just as a real press does. The button is the first one under the page whose Text
        /// matches exactly.
        /// </summary>
        static void Click(Page page, string text) => StartedApp.Run(() => ((IButtonController)All<Button>(page).First(b => b.Text == text)).SendClicked());

        /// <summary>
        /// Used where the app finishes its work asynchronously, such as page pushes, intents and
        /// background loads.
        /// </summary>
        static void Settle(Func<bool> done)
        {
            WaitFor(done);
            // A short pause after the condition holds, so that updates following the one that made
            // it true also land before the assertions.
            System.Threading.Thread.Sleep(20);
        }

        /// <summary>
        /// Trims every line, so Contains checks compare whole label texts without layout padding.
        /// </summary>
        static List<string> Screen() => StartedApp.Screen().Select(l => l.Trim()).ToList();

        /// <summary>
        /// Matches a row by the Name of its bound CustomMode. It throws when no row shows that
        /// name, so callers must be on the custom modes list.
        /// </summary>
        static CustomModeItem ModeItem(string name) => All<CustomModeItem>(Top()).First(i => ((CustomMode)i.BindingContext).Name == name);

        // The pencil of the mode's row.
        static void EditMode(string name)
        {
            // The pencil is the first Grid inside the row that carries a gesture recognizer. The
            // assertion proves that the tap pushed the edit page.
            Tap(All<Grid>(ModeItem(name)).First(g => g.GestureRecognizers.Count > 0));
            Assert.IsType<CustomModeEdit>(Top());
        }

        /// <summary>
        /// The row's first Switch is its enable switch. Setting IsToggled goes through the binding,
        /// so the app may refuse and flip it back.
        /// </summary>
        static void SwitchOn(string name) => StartedApp.Run(() => All<Switch>(ModeItem(name)).First().IsToggled = true);

        /// <summary>
        /// Any table name other than "system" reads the Global table. GetInt without a default
        /// throws when the setting is absent, so a test fails loudly if the app never wrote it.
        /// </summary>
        static int Device(string table, string name)
        {
            var resolver = Android.App.Application.Context.ContentResolver;
            // The resolver comes from the application context, so these reads see the same
            // settings the app writes when it applies a mode.
            return table == "system" ? Android.Provider.Settings.System.GetInt(resolver, name) : Android.Provider.Settings.Global.GetInt(resolver, name);
        }

        [Fact]
        public void CustomModesAreEditedAddedSwitchedOnTheDeviceAndDeleted()
        {
            var page = Open(MenuType.CustomModes);
            Assert.IsType<CustomModes>(page);
            Assert.Contains(AppResources.CustomModeQuiet, Screen());

            // A new mode: Add, name it, timeout 2 m, sound off, Save.
            Click(page, AppResources.AddNewMode);
            var edit = Top();
            Assert.IsType<CustomModeEdit>(edit);
            StartedApp.Run(() =>
            {
                All<Entry>(edit).First().Text = "Reading";
                // The first picker is the sleep timeout. Index 3 is stored as SleepTimeout 3 and
                // applied as 120000 ms, the 2 minutes checked further down.
                All<Picker>(edit).ElementAt(0).SelectedIndex = 3;
                // The second picker is the sound, and index 0 turns it off; the device later shows
                // mode_ringer 0 for this mode.
                All<Picker>(edit).ElementAt(1).SelectedIndex = 0;
            });
            Click(edit, AppResources.Save);
            // Single also proves that Save added exactly one mode named Reading.
            Assert.Equal(3, DbHelper.GetAllCustomModes().Single(m => m.Name == "Reading").SleepTimeout);
            Assert.Contains("Reading", Screen());

            // Edit it: Bluetooth on and Save is stored; a new name left with Back is thrown away.
            EditMode("Reading");
            // The edit page's second Switch is Bluetooth; bluetooth_on 1 after switching Reading
            // on confirms it.
            StartedApp.Run(() => All<Switch>(Top()).ElementAt(1).IsToggled = true);
            Click(Top(), AppResources.Save);
            Assert.True(DbHelper.GetAllCustomModes().Single(m => m.Name == "Reading").Bluetooth);
            EditMode("Reading");
            StartedApp.Run(() => All<Entry>(Top()).First().Text = "Films");
            // Leaving with Back must discard the unsaved rename, which the next three assertions
            // check in both the list and the database.
            Back();
            Assert.IsType<CustomModes>(Top());
            Assert.Contains("Reading", Screen());
            Assert.DoesNotContain(DbHelper.GetAllCustomModes(), m => m.Name == "Films");

            // Switching a mode on applies it to the device and keeps it the one enabled mode.
            SwitchOn(AppResources.CustomModeQuiet);
            // Compares four device settings as one tuple, so a failure shows them all. These are
            // the values the built-in Quiet mode writes.
            Assert.Equal((30000, 1, 1, 0), (Device("system", "screen_off_timeout"), Device("system", "screen_brightness_mode"), Device("global", "mode_ringer"), Device("global", "bluetooth_on")));
            // Quiet has id 2 and must be the only enabled mode after it is switched on.
            Assert.Equal(new[] { 2 }, DbHelper.GetAllCustomModes().Where(m => m.IsEnabled).Select(m => m.Id));
            SwitchOn("Reading");
            // Reading's settings: 120000 ms from timeout index 3, ringer 0 from sound off,
            // Bluetooth 1 from the edit. Brightness is left unchecked here.
            Assert.Equal((120000, 0, 1), (Device("system", "screen_off_timeout"), Device("global", "mode_ringer"), Device("global", "bluetooth_on")));
            Assert.Equal(new[] { "Reading" }, DbHelper.GetAllCustomModes().Where(m => m.IsEnabled).Select(m => m.Name));

            // Deleting the enabled mode, after its confirmation, leaves the first mode enabled.
            var alerts = DeviceState.Shown.Count;
            // Deleting the enabled mode triggers a confirmation alert, found among the lines shown
            // after the snapshot taken just before.
            EditMode("Reading");
            Click(Top(), AppResources.Delete);
            Assert.Contains(DeviceState.Shown.Skip(alerts), l => l.Contains(AppResources.CustomModeDeleteActiveMsg));
            Assert.DoesNotContain(DbHelper.GetAllCustomModes(), m => m.Name == "Reading");
            Assert.DoesNotContain("Reading", Screen());
            // After the enabled mode is deleted, the mode with id 1 becomes the enabled one.
            Assert.Equal(new[] { 1 }, DbHelper.GetAllCustomModes().Where(m => m.IsEnabled).Select(m => m.Id));
            // Leaving to the main page means the next test's Open never taps an item that is
            // already selected.
            Open(MenuType.MainPage);
        }

        // The schedule page: mode picker, seven day switches (Monday first), start and end time pickers, Save.
        static void AddSchedule(int modeIndex, int[] days, TimeSpan start, TimeSpan end)
        {
            // Day indexes count from Monday as 0, matching the order of the page's seven switches.
            // Save is clicked without checking the result, so callers test whether the page closed
            // or an alert appeared.
            Click(Top(), AppResources.AddScheduledMode);
            var page = Top();
            Assert.IsType<CustomModeSchedule>(page);
            StartedApp.Run(() =>
            {
                All<Picker>(page).First().SelectedIndex = modeIndex;
                // An empty days array toggles nothing, which the no-day refusal test relies on.
                foreach (var day in days) All<Switch>(page).ElementAt(day).IsToggled = true;
                All<TimePicker>(page).ElementAt(0).Time = start;
                All<TimePicker>(page).ElementAt(1).Time = end;
            });
            Click(page, AppResources.Save);
        }

        /// <summary>
        /// Alarm times are Unix milliseconds; converting to local time lets tests compare weekdays
        /// and clock times as the user sees them.
        /// </summary>
        static DateTime Local(DeviceState.Alarm alarm) => DateTimeOffset.FromUnixTimeMilliseconds(alarm.TriggerAtMillis).LocalDateTime;

        [Fact]
        public void SchedulesSetWeeklyAlarmsAtTheNearestTimesAndGoWithTheToggleAndDelete()
        {
            Open(MenuType.CustomModes);
            // Setting the view model property acts like the page's toggle, and the value is stored
            // at once.
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = true);
            Assert.True(DbHelper.GetSetting("TimeDependantModes", false));
            // Picker index 1 is stored as mode id 2.
            StartedApp.Run(() => App.Locator.CustomModes.FallbackModeSelectedIndex = 1);
            Assert.Equal(2, DbHelper.GetSetting("FallbackModeId", 1));

            // Night on Monday and Wednesday, 22:00 to 06:00.
            var before = DeviceState.Alarms.Select(a => a.Operation).ToList();
            // Picker index 2 is the mode with id 3, as the ModeId extras show; days 0 and 2 are
            // Monday and Wednesday.
            AddSchedule(2, new[] { 0, 2 }, new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0));
            Assert.IsType<CustomModes>(Top());
            // AbbreviatedDayNames starts at Sunday, so indexes 1 and 3 name the Monday and
            // Wednesday that the switches count as 0 and 2.
            Assert.Contains(AppResources.Days + ": " + string.Join(", ", new[] { 1, 3 }.Select(d => System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[d])), Screen());
            // Times appear in the current culture's short time format ("t"), so the expected text
            // is built the same way.
            Assert.Contains(AppResources.Time + ": " + new DateTime(1970, 1, 1, 22, 0, 0).ToString("t") + " - " + new DateTime(1970, 1, 1, 6, 0, 0).ToString("t"), Screen());

            // New alarms are those whose Operation was not registered before this schedule, which
            // leaves other tests' alarms out.
            var alarms = DeviceState.Alarms.Where(a => !before.Contains(a.Operation)).ToList();
            // Four alarms: two days times one start and one end each.
            Assert.Equal(4, alarms.Count);
            Assert.All(alarms, a => Assert.Equal(3, a.Operation.Intent.GetIntExtra("ModeId", 0)));
            // Every alarm repeats weekly: 7 days is 604800000 ms.
            Assert.All(alarms, a => Assert.Equal(TimeSpan.FromDays(7).TotalMilliseconds, a.IntervalMillis));
            // Each at the nearest coming weekday and time: starts Mon and Wed 22:00, ends the next mornings at 06:00.
            Assert.All(alarms, a => Assert.InRange(Local(a), DateTime.Now, DateTime.Now.AddDays(7)));
            // Start alarms carry IsItStart true. Sorting the "Day HH:mm" strings makes the order
            // independent of today's weekday.
            Assert.Equal(new[] { "Monday 22:00", "Wednesday 22:00" },
                alarms.Where(a => a.Operation.Intent.GetBooleanExtra("IsItStart", false)).Select(a => Local(a).DayOfWeek + " " + Local(a).ToString("HH:mm")).OrderBy(t => t));
            // Each night range ends the next morning, so Monday's ends Tuesday and Wednesday's
            // ends Thursday. Default string ordering puts "Thursday" before "Tuesday" because 'h'
            // sorts before 'u'.
            Assert.Equal(new[] { "Thursday 06:00", "Tuesday 06:00" },
                alarms.Where(a => !a.Operation.Intent.GetBooleanExtra("IsItStart", true)).Select(a => Local(a).DayOfWeek + " " + Local(a).ToString("HH:mm")).OrderBy(t => t));

            // The toggle off cancels them, on again sets them again; the row's ✕ deletes the schedule and its alarms.
            var mine = alarms.Select(a => a.Operation).ToList();
            // Turning time-dependent modes off must cancel every alarm this schedule set, matched
            // by their Operation.
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = false);
            Assert.DoesNotContain(DeviceState.Alarms, a => mine.Contains(a.Operation));
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = true);
            // Turning the toggle back on registers all four again with Operations equal to the
            // ones cancelled.
            Assert.Equal(4, DeviceState.Alarms.Count(a => mine.Contains(a.Operation)));
            // The schedule just added has the highest Id, so its row is the last after ordering.
            var row = All<ScheduledModeItem>(Top()).OrderBy(r => ((ScheduledCustomMode)r.BindingContext).Id).Last();
            // The row's ✕ is its first Grid with a gesture recognizer.
            Tap(All<Grid>(row).First(g => g.GestureRecognizers.Count > 0));
            Assert.DoesNotContain(DeviceState.Alarms, a => mine.Contains(a.Operation));
            // The list on screen and the stored schedules must agree after the delete.
            Assert.Equal(All<ScheduledModeItem>(Top()).Count(), DbHelper.GetAllScheduledCustomModes().Count);
            Open(MenuType.MainPage);
        }

        [Fact]
        public void ScheduleChecksRefuseEqualTimesNoDayAndOverlapsAndModesNeedTheWritePermission()
        {
            Open(MenuType.CustomModes);
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = true);
            // Ids of schedules saved before this test, so Saved and DeleteAdded touch only the
            // ones this test adds.
            var existing = DbHelper.GetAllScheduledCustomModes().Select(m => m.Id).ToList();
            var alerts = DeviceState.Shown.Count;
            // Returns the latest alert line shown since the snapshot, or null when none appeared.
            string Alert() => DeviceState.Shown.Skip(alerts).LastOrDefault(l => l.StartsWith("[alert]"));
            int Saved() => DbHelper.GetAllScheduledCustomModes().Count(m => !existing.Contains(m.Id));

            // A start equal to the end is refused with an alert and the schedule page stays open.
            AddSchedule(1, new[] { 0 }, new TimeSpan(8, 0, 0), new TimeSpan(8, 0, 0));
            Assert.Contains(AppResources.ConflictScheduleStartEndTime, Alert());
            // The refused page is still on top, so Back returns to the list before the next
            // attempt.
            Back();
            AddSchedule(1, new int[0], new TimeSpan(8, 0, 0), new TimeSpan(9, 0, 0));
            Assert.Contains(AppResources.SelectOneDay, Alert());
            Back();
            // Neither refused attempt may have stored a schedule.
            Assert.Equal(0, Saved());

            // Against Monday and Wednesday 22:00–06:00: 23:00–23:30 on Monday overlaps; 06:00–22:00 touches only
            // the ends (half-open ranges); 01:00–03:00 is clear on Monday but not on Tuesday, where Monday's range runs on
            // past midnight, and a Sunday 22:00–02:00 runs into Monday's 01:00–03:00.
            AddSchedule(2, new[] { 0, 2 }, new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0));
            // Monday 23:00–23:30 lies inside Monday 22:00 to Tuesday 06:00.
            AddSchedule(1, new[] { 0 }, new TimeSpan(23, 0, 0), new TimeSpan(23, 30, 0));
            Assert.Contains(AppResources.ConflictScheduleMsg, Alert());
            // A conflict keeps the schedule page open for correction.
            Assert.IsType<CustomModeSchedule>(Top());
            Back();
            // Monday 06:00–22:00 ends exactly where Monday night begins, so it is accepted and the
            // page returns to the list without Back.
            AddSchedule(1, new[] { 0 }, new TimeSpan(6, 0, 0), new TimeSpan(22, 0, 0));
            // Monday 01:00–03:00 is accepted: no schedule runs on Sunday night, so Monday morning
            // is free.
            AddSchedule(1, new[] { 0 }, new TimeSpan(1, 0, 0), new TimeSpan(3, 0, 0));
            Assert.IsType<CustomModes>(Top());
            // (1, 1, 3) is Tuesday 01:00–03:00, inside Monday night's range; (6, 22, 2) is Sunday
            // 22:00 to Monday 02:00, which runs into the Monday 01:00–03:00 just saved.
            foreach (var (day, start, end) in new[] { (1, 1, 3), (6, 22, 2) })
            {
                AddSchedule(1, new[] { day }, new TimeSpan(start, 0, 0), new TimeSpan(end, 0, 0));
                Assert.IsType<CustomModeSchedule>(Top());
                Back();
            }
            // Three schedules were kept: the night, the 06:00–22:00 and the 01:00–03:00 ones.
            Assert.Equal(3, Saved());
            void DeleteAdded()
            {
                // Runs the list's delete command directly with each added id, the same command the
                // row's ✕ triggers.
                foreach (var id in DbHelper.GetAllScheduledCustomModes().Select(m => m.Id).Except(existing))
                    StartedApp.Run(() => App.Locator.CustomModes.DeleteScheduledModeCmd.Execute(id));
                Assert.Equal(0, Saved());
            }
            DeleteAdded();

            // Nearest times, one schedule at a time (Sunday's runs into Monday): a start already passed today goes to
            // next week; an end after midnight on Sunday is on Monday.
            var before = DeviceState.Alarms.Select(a => a.Operation).ToList();
            // Local times of alarms added since the snapshot below.
            List<DateTime> Alarms() => DeviceState.Alarms.Where(a => !before.Contains(a.Operation)).Select(Local).ToList();
            // Converts DayOfWeek, which counts from Sunday as 0, to the Monday-first index the
            // switches use. Sunday gives (0 + 6) % 7 = 6 and Monday gives (1 + 6) % 7 = 0.
            var today = ((int)DateTime.Today.DayOfWeek + 6) % 7;
            // A start at 00:00 today has already passed, so its nearest occurrence is the same
            // weekday next week, DateTime.Today.AddDays(7).
            AddSchedule(0, new[] { today }, TimeSpan.Zero, new TimeSpan(0, 1, 0));
            Assert.Contains(DateTime.Today.AddDays(7), Alarms());
            DeleteAdded();
            // Sunday 23:50 to 00:10: the end falls after midnight, so its alarm lands on Monday at
            // 00:10.
            AddSchedule(0, new[] { 6 }, new TimeSpan(23, 50, 0), new TimeSpan(0, 10, 0));
            Assert.Contains(Alarms(), t => t.DayOfWeek == DayOfWeek.Monday && t.TimeOfDay == new TimeSpan(0, 10, 0));
            DeleteAdded();

            // Without "modify system settings" a mode can't be switched on: the switch goes back, an alert asks for
            // the permission and its screen opens; the time-dependent toggle stays off the same way.
            var enabled = DbHelper.GetAllCustomModes().Single(m => m.IsEnabled).Id;
            // Chooses the mode to switch: Quiet when mode 3 is the enabled one, Night otherwise.
            var night = enabled == 3 ? AppResources.CustomModeQuiet : AppResources.CustomModeNight;
            // The toggle is turned off first, so that turning it on below is the attempt that the
            // missing permission must refuse.
            StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = false);
            // The finally block restores the permission even when an assertion fails, so later
            // tests still run with it granted.
            DeviceState.CanWriteSettings = false;
            try
            {
                alerts = DeviceState.Shown.Count;
                SwitchOn(night);
                Assert.Contains(AppResources.PermissionSettings, Alert());
                // Besides the alert, the platform screen for granting "modify system settings"
                // must have been opened.
                Assert.Contains(DeviceState.ShownIntents, i => i.Action == "android.settings.action.MANAGE_WRITE_SETTINGS");
                // The refused switch flips back off.
                Assert.False(All<Switch>(ModeItem(night)).First().IsToggled);
                StartedApp.Run(() => App.Locator.CustomModes.TimeDependantModes = true);
                // The view model itself refuses the change, so reading the property shows it still
                // off.
                Assert.False(App.Locator.CustomModes.TimeDependantModes);
            }
            finally
            {
                DeviceState.CanWriteSettings = true;
            }
            // Neither refusal changed which mode is enabled.
            Assert.Equal(enabled, DbHelper.GetAllCustomModes().Single(m => m.IsEnabled).Id);
            // The enabled mode's own switch can't be turned off.
            var current = DbHelper.GetCustomMode(enabled).Name;
            // Turning off the enabled mode's switch is reverted; the next line reads the switch
            // from a fresh lookup of the row.
            StartedApp.Run(() => All<Switch>(ModeItem(current)).First().IsToggled = false);
            Assert.True(All<Switch>(ModeItem(current)).First().IsToggled);
            Assert.Equal(enabled, DbHelper.GetAllCustomModes().Single(m => m.IsEnabled).Id);
            Open(MenuType.MainPage);
        }

        /// <summary>
        /// Opens the settings hub from the drawer, presses one of its buttons and returns the page
        /// that was pushed.
        /// </summary>
        static Page OpenSettings(string button)
        {
            var hub = Open(MenuType.Settings);
            Assert.IsType<Settings>(hub);
            Click(hub, button);
            return Top();
        }

        /// <summary>
        /// Lines shown since a snapshot count, so tests ignore output from earlier steps.
        /// </summary>
        static List<string> Shown(int from) => DeviceState.Shown.Skip(from).ToList();

        [Fact]
        public void SettingsHubOpensItsFourPagesAndBackReturnsToIt()
        {
            // Each hub button must push its own page, and Back must return to the hub before the
            // next button is pressed.
            foreach (var (button, type) in new[] { (AppResources.SettingsGeneral, typeof(SettingsGeneral)), (AppResources.SettingsNotifications, typeof(SettingsNotifications)),
                                                  (AppResources.SettingsSounds, typeof(SettingsSounds)), (AppResources.SettingsWidget, typeof(SettingsWidget)) })
            {
                Assert.IsType(type, OpenSettings(button));
                Back();
                Assert.IsType<Settings>(Top());
            }
            Open(MenuType.MainPage);
        }

        [Fact]
        public void GeneralSettingsAreStoredReadBackAndDeleteTheData()
        {
            var page = OpenSettings(AppResources.SettingsGeneral);
            var vm = App.Locator.SettingsGeneral;
            // Snapshot of the current values, restored by the second Set call so other tests start
            // from the same settings.
            var old = (vm.TemperatureScaleSelectedIndex, vm.TimeLeftDataSourceSelectedIndex, vm.TimeLeftFormatSelectedIndex, vm.ReferenceLevelMin, vm.ReferenceLevelMax, vm.ShowChargingMarkers);
            var flip = !vm.ShowChargingMarkers;
            // The pickers are temperature scale, time-left source and format, in that order.
            // Steppers 2 and 3 hold the reference minimum and maximum. The first four switches are
            // set together.
            void Set(int temperature, int source, int format, int min, int max, bool toggles) => StartedApp.Run(() =>
            {
                All<Picker>(page).ElementAt(0).SelectedIndex = temperature;
                All<Picker>(page).ElementAt(1).SelectedIndex = source;
                All<Picker>(page).ElementAt(2).SelectedIndex = format;
                All<Stepper>(page).ElementAt(2).Value = min;
                All<Stepper>(page).ElementAt(3).Value = max;
                foreach (var toggle in All<Switch>(page).Take(4)) toggle.IsToggled = toggles;
            });
            // These pickers have two options, so 1 - index flips between 0 and 1 whatever the
            // current choice is.
            Set(1 - old.Item1, 1 - old.Item2, 1 - old.Item3, 10, 90, flip);
            // What the app reads at its next start.
            var read = new BatteryStatusXamarin.ViewModel.SettingsGeneralViewModel();
            // A new view model loads from storage, which proves the values were stored and not
            // only held by the page's view model. All four switches are expected to equal flip.
            Assert.Equal((1 - old.Item1, 1 - old.Item2, 1 - old.Item3, 10, 90, flip, flip, flip, flip),
                (read.TemperatureScaleSelectedIndex, read.TimeLeftDataSourceSelectedIndex, read.TimeLeftFormatSelectedIndex, read.ReferenceLevelMin,
                 read.ReferenceLevelMax, read.ShowChargingMarkers, read.OpenAppWhenPlugging, read.FlashlightOffOnExit, read.FlashlightOffOnLock));
            Assert.Equal(1 - old.Item1, DbHelper.GetSetting("TemperatureScaleSelectedIndex", -1));
            Set(old.Item1, old.Item2, old.Item3, old.Item4, old.Item5, old.Item6);

            // Keep data for 1 day: after the warning, rows older than that go.
            LogHelper.AddEntries(new List<LogItem> { new LogItem { Time = DateTime.Now.AddDays(-3), Percent = 90, Network = "" }, new LogItem { Time = DateTime.Now.AddHours(-1), Percent = 60, Network = "" } });
            // Opens the data-period panel; the Entry and last Picker below belong to it.
            StartedApp.Run(() => vm.OpenChangeDataPeriod.Execute(null));
            // Value "1" with unit index 0, stored later as GatherDataPeriodValue 1 and
            // GatherDataPeriodType 0, and shown as one day.
            StartedApp.Run(() => { All<Entry>(page).First().Text = "1"; All<Picker>(page).Last().SelectedIndex = 0; });
            var shown = DeviceState.Shown.Count;
            // Confirming a shorter period first shows a warning that older data will be deleted.
            Click(page, AppResources.okLowerCase);
            Assert.Contains(Shown(shown), l => l.Contains(AppResources.DeleteOlderDataWarning));
            // The label joins number and unit with a non-breaking space, so ordinary spaces on
            // screen are normalised before comparing.
            Assert.Contains("1\u00A0" + AppResources.Day1, Screen().Select(l => l.Replace(' ', '\u00A0')));
            var rows = DbHelper.Connection.Table<LogItem>().ToList();
            // The entry from three days ago is deleted and the one from an hour ago (60 %) is
            // kept.
            Assert.DoesNotContain(rows, r => r.Time < DateTime.UtcNow.AddDays(-1));
            Assert.Contains(rows, r => r.Percent == 60);
            // Opening the page again keeps the confirmed period.
            Back();
            page = OpenSettings(AppResources.SettingsGeneral);
            // The defaults 2 and 1 would come back if the confirmed period had not been stored.
            Assert.Equal((1, 0), (DbHelper.GetSetting("GatherDataPeriodValue", 2), DbHelper.GetSetting("GatherDataPeriodType", 1)));

            // Delete all data: the log is empty and the dashboard has nothing to show.
            Click(page, AppResources.DeleteDataBtnText);
            // Uses the earlier snapshot, so the warning lines are still included, but only the
            // data-deleted title is checked.
            Assert.Contains(Shown(shown), l => l.Contains(AppResources.DataDeletedTitle));
            Assert.Empty(DbHelper.Connection.Table<LogItem>().ToList());
            // Resets the period to 2 with unit index 1 through the same open and OK commands the
            // panel uses.
            StartedApp.Run(() => { vm.OpenChangeDataPeriod.Execute(null); vm.GatherDataPeriodValue = 2; vm.GatherDataPeriodTypeSelectedIndex = 1; vm.ChangeDataPeriodOk.Execute(null); });
            Back();
            Open(MenuType.MainPage);
            // With the log empty, the dashboard shows the not-available text.
            Assert.Contains(AppResources.NotAvailableShort, Screen());
        }

        [Fact]
        public void OnBatteryTheDashboardFollowsTheTimeLeftSourceChosenInGeneralSettings()
        {
            // 79 % three hours ago, then 76 % two hours ago falling 1 % every 10 minutes to 64 % now:
            // 6 %/h now, 5 %/h on average.
            Open(MenuType.MainPage);
            // The battery level and time-left source in use are saved, so the end of the test can
            // restore them.
            var level = DeviceState.BatteryLevel;
            var source = DbHelper.GetSetting("TimeLeftDataSourceSelectedIndex", 0);
            StartedApp.Run(() => DeviceState.SetBattery(level: 64, plugged: 0, status: 3));
            // Clears the log so that only the entries below feed the rates.
            LogHelper.DeleteAllData();
            // Thirteen entries at -120, -110, … 0 minutes with 76 % down to 64 %, plus 79 % at
            // -180 minutes. Recent rate: 1 % per 10 minutes = 6 %/h; average: (79 - 64) / 3 h = 5
            // %/h.
            LogHelper.AddEntries(Enumerable.Range(0, 13).Select(i => new LogItem { Time = DateTime.Now.AddMinutes(-120 + 10 * i), Percent = 76 - i, Network = "" })
                .Prepend(new LogItem { Time = DateTime.Now.AddMinutes(-180), Percent = 79, Network = "" }).ToList());
            // Builds the dashboard's "h hours, m minutes" text, with non-breaking spaces between
            // number and unit.
            string Hours(int h, int m) => h + "\u00A0" + AppResources.Hour3 + AppResources.Comma + m + "\u00A0" + AppResources.Minute3;
            void SetSource(int index)
            {
                var page = OpenSettings(AppResources.SettingsGeneral);
                StartedApp.Run(() => All<Picker>(page).ElementAt(1).SelectedIndex = index);
                Back();
                // The rate label names the source, current rate for index 0 and average otherwise,
                // so waiting on it shows the dashboard has picked up the choice.
                Settle(() => App.Locator.Main.CurrentRateLabel == (index == 0 ? AppResources.StatsCurrentDischargingRate : AppResources.StatsAverageDischargingRate));
            }
            SetSource(0);
            // As the dashboard's refresh tap does.
            StartedApp.Run(() => App.Locator.Main.RefreshStatsAndBattery(false));
            // Current source: 64 % at 6 %/h is 10.67 h, shown as 10 hours 40 minutes.
            Settle(() => App.Locator.Main.StatsTimeLeft == Hours(10, 40));
            Assert.Equal(Hours(10, 40), App.Locator.Main.StatsTimeLeft);
            SetSource(1);
            // Average source: 64 % at 5 %/h is 12.8 h, shown as 12 hours 48 minutes.
            Assert.Equal((AppResources.StatsAverageDischargingRate, Hours(12, 48)), (App.Locator.Main.CurrentRateLabel, App.Locator.Main.StatsTimeLeft));
            // Restores the source and battery level that the test found.
            SetSource(source);
            StartedApp.Run(() => DeviceState.SetBattery(level: level));
            Open(MenuType.MainPage);
        }

        [Fact]
        public void NotificationSettingsDriveTheStatusBarNotificationAndAreStored()
        {
            var page = OpenSettings(AppResources.SettingsNotifications);
            var vm = App.Locator.SettingsNotifications;
            // The page's first switch controls the status-bar notification, posted under id 0.
            var statusBar = All<Switch>(page).First();
            StartedApp.Run(() => statusBar.IsToggled = false);
            Assert.False(DeviceState.Notifications.ContainsKey(0));
            Assert.False(DbHelper.GetSetting("NotificationStatusBar", true));
            // An icon chosen meanwhile posts nothing.
            StartedApp.Run(() => vm.SetStatusBarIcon.Execute("2"));
            Assert.False(DeviceState.Notifications.ContainsKey(0));
            StartedApp.Run(() => statusBar.IsToggled = true);
            // Turning the switch back on posts the notification again.
            Assert.True(DeviceState.Notifications.ContainsKey(0));

            // Icon style 2, then back to 1.
            Tap(All<Grid>(page).Where(g => g.GestureRecognizers.Count > 0).ElementAt(1));
            // The second tappable Grid selects icon style 2; the posted icon name carries that
            // style's prefix and the choice is stored.
            Assert.StartsWith("ic_status_bar_2_", DeviceState.Notifications[0].IconName);
            Assert.Equal(2, DbHelper.GetSetting("StatusBarIcon", 1));
            // The first tappable Grid selects style 1 again.
            Tap(All<Grid>(page).Where(g => g.GestureRecognizers.Count > 0).ElementAt(0));
            Assert.DoesNotContain("_2_", DeviceState.Notifications[0].IconName);

            // Add Music from the activity list, then remove it with its ✕.
            var before = DbHelper.GetSetting("ActivitiesOnNotification", "");
            // The new activity is appended after the existing ';'-separated entries with the
            // current count as its position. For example, two stored entries give position 2 and
            // an appended "2-1".
            var position = before.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length;
            Click(page, AppResources.ActivitiesNotificationAdd);
            Assert.True(vm.ActivitiesListPanelIsVisible);
            // Selecting a ListView item is how the activity list reports a choice; the panel then
            // closes.
            StartedApp.Run(() => All<ListView>(page).First().SelectedItem = vm.ActivitiesList.First(a => a.ActivityType == ActivityType.Music));
            Assert.Equal((before == "" ? "" : before + ";") + position + "-1", DbHelper.GetSetting("ActivitiesOnNotification", ""));
            Assert.False(vm.ActivitiesListPanelIsVisible);
            Assert.Contains(AppResources.ActivityMusic, Screen());
            // The notification content must now include the music icon.
            Assert.Contains("ic_music_white", DeviceState.Notifications[0].Content.ToString());
            // The ✕ of the last activity row, which is the Music row just added, removes it and
            // restores the stored list.
            Tap(All<Grid>(All<ActivityNotificationSettingItem>(page).Last()).First(g => g.GestureRecognizers.Count > 0));
            Assert.Equal(before, DbHelper.GetSetting("ActivitiesOnNotification", ""));

            // Alerts: each switch, the low threshold, the drain sensitivity and the quiet hours are stored.
            var old = (vm.NotifyWhenBatteryFullTillUnplugged, vm.NotifyWhenBatteryLowUntilPluggedIn, vm.DisableNotificationsAtNight, vm.LowBatteryThreshold,
                vm.BatteryDischargingFastSensitivitySelectedIndex, vm.NotificationsNightModeStart);
            // Switches 2, 4 and 6 are the three alert toggles. The first stepper, picker and time
            // picker are the low threshold, the drain sensitivity and the start of the quiet
            // hours.
            StartedApp.Run(() =>
            {
                All<Switch>(page).ElementAt(2).IsToggled = !old.Item1;
                All<Switch>(page).ElementAt(4).IsToggled = !old.Item2;
                All<Switch>(page).ElementAt(6).IsToggled = !old.Item3;
                All<Stepper>(page).First().Value = 15;
                All<Picker>(page).First().SelectedIndex = 2;
                All<TimePicker>(page).First().Time = new TimeSpan(23, 30, 0);
            });
            // Each read passes the old value as its default, so a value that was never stored
            // fails the check.
            Assert.Equal(!old.Item1, DbHelper.GetSetting("NotifyWhenBatteryFullTillUnplugged", old.Item1));
            Assert.Equal(!old.Item2, DbHelper.GetSetting("NotifyWhenBatteryLowUntilPluggedIn", old.Item2));
            Assert.Equal(!old.Item3, DbHelper.GetSetting("DisableNotificationsAtNight", old.Item3));
            Assert.Equal(15, DbHelper.GetSetting("LowBatteryThreshold", 25));
            Assert.Equal(2, DbHelper.GetSetting("BatteryDischargingFastSensitivitySelectedIndex", 1));
            // Only the time of day matters for the night-mode start, so the stored DateTime is
            // reduced to TimeOfDay.
            Assert.Equal(new TimeSpan(23, 30, 0), DbHelper.GetSetting("NotificationsNightModeStart", DateTime.MinValue, true).TimeOfDay);
            // Puts every alert setting back to the values found at the start.
            StartedApp.Run(() =>
            {
                All<Switch>(page).ElementAt(2).IsToggled = old.Item1;
                All<Switch>(page).ElementAt(4).IsToggled = old.Item2;
                All<Switch>(page).ElementAt(6).IsToggled = old.Item3;
                All<Stepper>(page).First().Value = old.Item4;
                All<Picker>(page).First().SelectedIndex = old.Item5;
                All<TimePicker>(page).First().Time = old.Item6;
            });
            Back();
            Open(MenuType.MainPage);
        }

        [Fact]
        public void SoundChoicesAreStoredAndPreviewedAndTheSpeechSettingsOpen()
        {
            // Other tests store sound choices behind the page's back: load them as a fresh start would. A changed one
            // reaches the bound pickers from the main thread.
            var vm = App.Locator.SettingsSounds;
            var full = DbHelper.GetSetting("SoundBatteryFullSelectedIndex", 1);
            // Stores a value that differs from what the view model holds (2, or 3 when it already
            // shows 2), so LoadSettings must raise a change.
            DbHelper.SetSetting("SoundBatteryFullSelectedIndex", vm.SoundBatteryFullSelectedIndex == 2 ? 3 : 2);
            var offMain = false;
            // Records whether any property change was raised off the main thread, where bound
            // pickers must not be updated.
            vm.PropertyChanged += (s, e) => offMain |= Xamarin.Forms.Device.IsInvokeRequired;
            StartedApp.Run(() => vm.LoadSettings());
            var page = OpenSettings(AppResources.SettingsSounds);
            var pickers = All<Picker>(page).ToList();
            // The page loads the stored choices in the background.
            var stored = new[] { ("SoundBatteryLowSelectedIndex", 1), ("SoundBatteryFullSelectedIndex", 1), ("SoundBatteryDrainingSelectedIndex", 1),
                                 ("SoundStartedChargingSelectedIndex", 0), ("SoundFinishedChargingSelectedIndex", 0) }.Select(k => DbHelper.GetSetting(k.Item1, k.Item2)).ToList();
            // Waits until the background load has set every picker.
            Settle(() => pickers.Select(p => p.SelectedIndex).SequenceEqual(stored));
            // Every change raised by the load came on the main thread.
            Assert.False(offMain);
            var old = pickers.Select(p => p.SelectedIndex).ToList();
            Assert.Equal(stored, old);
            var shown = DeviceState.Shown.Count;
            // Battery low: sound #3 plays raw sound3; voice #2 speaks the battery-low message.
            StartedApp.Run(() => pickers[0].SelectedIndex = 4);
            Assert.Equal(4, DbHelper.GetSetting("SoundBatteryLowSelectedIndex", 1));
            Assert.Contains("[sound] sound3", Shown(shown));
            // Index 10 is a voice, which speaks the battery-low title and message.
            StartedApp.Run(() => pickers[0].SelectedIndex = 10);
            Assert.Contains("[speech] " + AppResources.ToastTitleBatteryLow + ". " + string.Format(AppResources.BatteryLowMessage, 20) + ".", Shown(shown));
            // Charging started: default sound; charging stopped: none plays silence.
            StartedApp.Run(() => pickers[3].SelectedIndex = 1);
            Assert.Contains("[sound] content://settings/system/notification_sound", Shown(shown));
            // The selection goes to 2 first so that moving to 0 is a real change and plays the
            // preview of "none".
            StartedApp.Run(() => pickers[4].SelectedIndex = 2);
            StartedApp.Run(() => pickers[4].SelectedIndex = 0);
            Assert.Contains("[sound] silence", Shown(shown));
            // The last selection of each picker is stored.
            Assert.Equal((10, 1, 0), (DbHelper.GetSetting("SoundBatteryLowSelectedIndex", -1), DbHelper.GetSetting("SoundStartedChargingSelectedIndex", -1), DbHelper.GetSetting("SoundFinishedChargingSelectedIndex", -1)));

            Click(page, AppResources.TextToSpeechBtn);
            // The speech button opens the platform's text-to-speech settings screen.
            Assert.Contains(Shown(shown), l => l.StartsWith("[shown]") && l.Contains("TTS_SETTINGS"));
            // Puts the five pickers back and rewrites the saved full-battery choice that this test
            // overrode.
            StartedApp.Run(() => { for (int i = 0; i < pickers.Count; i++) pickers[i].SelectedIndex = old[i]; });
            DbHelper.SetSetting("SoundBatteryFullSelectedIndex", full);
            Back();
            Open(MenuType.MainPage);
        }

        [Fact]
        public void WidgetColourOpacityAndFillAreStored()
        {
            var page = OpenSettings(AppResources.SettingsWidget);
            var vm = App.Locator.SettingsWidget;
            var old = (vm.BackgroundColorSelectedItem, vm.BackgroundOpacity, vm.FillColorSelectedIndex);
            // Change opens the palette; picking blue (green if blue is already chosen) closes it, the swatch takes the
            // colour and it is stored.
            var colour = old.Item1 == "#2196f3" ? "#4caf50" : "#2196f3";
            Click(page, AppResources.ChangeDataPeriodBtnText);
            Assert.True(vm.ColorPickerIsVisible);
            // Setting the palette's SelectedItem acts like picking a swatch.
            StartedApp.Run(() => All<WrapPanel>(page).First().SelectedItem = colour);
            Assert.False(vm.ColorPickerIsVisible);
            // The swatch Grid takes on the chosen colour.
            Assert.Contains(All<Grid>(page), g => g.BackgroundColor == Color.FromHex(colour));
            Assert.Equal(colour, DbHelper.GetSetting("WidgetBackgroundColor", ""));
            // Tapping outside the palette closes it without a choice.
            Click(page, AppResources.ChangeDataPeriodBtnText);
            // The last tappable Grid is the area around the palette; tapping it closes the palette
            // without changing the colour.
            Tap(All<Grid>(page).Last(g => g.GestureRecognizers.Count > 0));
            Assert.False(vm.ColorPickerIsVisible);

            // Opacity 40 is shown as "40%"; fill picker index 1 is stored as WidgetFillColor 1.
            StartedApp.Run(() => { All<Slider>(page).First().Value = 40; All<Picker>(page).First().SelectedIndex = 1; });
            Assert.Contains("40%", Screen());
            Assert.Equal((40, 1), (DbHelper.GetSetting("WidgetBackgroundOpacity", 0), DbHelper.GetSetting("WidgetFillColor", 0)));
            // Restores the widget settings through the view model.
            StartedApp.Run(() => { vm.BackgroundColorSelectedItem = old.Item1; vm.BackgroundOpacity = old.Item2; vm.FillColorSelectedIndex = old.Item3; });
            Back();
            Open(MenuType.MainPage);
        }

        // Taps an icon button (its whole area is one tap target).
        static void TapButton(Element root, string text) => Tap(All<IconButton>(root).First(b => b.Text == text && Visible(b)));

        /// <summary>
        /// An element counts as visible when it and every ancestor are visible. Elements that are
        /// not VisualElements pass through, and reaching a null parent ends the walk with true.
        /// </summary>
        static bool Visible(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Visible(e.Parent);

        /// <summary>
        /// Intents started since a snapshot count.
        /// </summary>
        List<Android.Content.Intent> Intents(int from) => DeviceState.ShownIntents.Skip(from).ToList();

        [Fact]
        public void FeedbackPageLeadsToSharingAndTheRatePromptOpensTheStore()
        {
            var page = Open(MenuType.Feedback);
            Assert.IsType<Feedback>(page);
            var screen = Screen();
            Assert.Contains(AppResources.FbDoYouLikeThisApp, screen);
            Assert.Contains(AppResources.FbProblemWithApp, screen);
            TapButton(page, AppResources.FbILikeThisApp);
            // The share page is pushed asynchronously, so the test waits for it before asserting.
            Settle(() => Top() is ShareReview);
            Assert.IsType<ShareReview>(Top());
            Back();
            Assert.IsType<Feedback>(Top());

            // The prompt on the dashboard, when the app comes back after 7 uses over 5 days: remind later hides it,
            // "rate" opens the app's store listing and stops the reminder.
            Open(MenuType.MainPage);
            // Sets up the conditions for the rate prompt: seven uses with a start six days ago,
            // not yet shown and not disabled. The app then goes home and comes back, so it checks
            // again. An empty Run comes before the screen is read.
            void Prompt()
            {
                DbHelper.SetSetting("RateHelperDisabled", false);
                DbHelper.SetSetting("RateHelperFirstTimeShown", false);
                DbHelper.SetSetting("RateHelperCurrentUsage", 7);
                DbHelper.SetSetting("RateHelperStartDate", DateTime.UtcNow.AddDays(-6));
                DeviceState.Home();
                DeviceState.Launch(typeof(BatteryStatusXamarin.Droid.MainActivity));
                StartedApp.Run(() => { });
                Assert.Contains(AppResources.FbRateQuestion, Screen());
            }
            Prompt();
            // Remind later only hides the prompt; the second Prompt call can show it again.
            TapButton(App.Locator.Main.MainPage, AppResources.FbRemindLater);
            Settle(() => !App.Locator.Main.ShowFeedback);
            Assert.DoesNotContain(AppResources.FbRateQuestion, Screen());
            var intents = DeviceState.ShownIntents.Count;
            Prompt();
            TapButton(App.Locator.Main.MainPage, AppResources.FbRateText);
            // Rating opens the store asynchronously, so the test waits for the intent.
            Settle(() => Intents(intents).Any());
            Assert.False(App.Locator.Main.ShowFeedback);
            Assert.Equal("market://details?id=" + Android.App.Application.Context.PackageName, Intents(intents).Single().Data.ToString());
            // Rating disables the reminder, and the next line resets that flag for the other
            // tests.
            Assert.True(DbHelper.GetSetting("RateHelperDisabled", false));
            DbHelper.SetSetting("RateHelperDisabled", false);
        }

        [Fact]
        public void ShareButtonsOpenTheStoreTwitterWhatsAppMailAndTheShareSheet()
        {
            Open(MenuType.Feedback);
            TapButton(Top(), AppResources.FbILikeThisApp);
            Settle(() => Top() is ShareReview);
            var page = Top();
            // The public store link and share text that every destination must carry.
            var link = "http://play.google.com/store/apps/details?id=" + Android.App.Application.Context.PackageName;
            var text = AppResources.FbShareText0 + " " + AppResources.FbShareText1;
            // The share list's rows, as the list makes them.
            var list = All<ListView>(page).First();
            // Takes the ViewCells from TemplatedItems by index, so each row is the one the list
            // built from its template, with its item as BindingContext.
            var rows = list.ItemsSource.Cast<ShareItem>().Select((item, i) => (ViewCell)list.TemplatedItems[i]).ToList();
            // The share list has eleven destinations.
            Assert.Equal(11, rows.Count);
            // Taps the first IconButton of the destination's row and requires exactly one intent
            // as the result.
            Android.Content.Intent Share(ShareDestination destination)
            {
                var from = DeviceState.ShownIntents.Count;
                var row = rows.First(r => ((ShareItem)r.BindingContext).Id == destination);
                Tap(All<IconButton>(row.View).First());
                return Intents(from).Single();
            }
            // The tweet URI carries the text and link without encoding.
            Assert.Equal("https://twitter.com/intent/tweet?text=" + text + " " + link, Share(ShareDestination.Twitter).Data.ToString());
            // This URI carries text and link URL-encoded, joined by a line break.
            Assert.Equal("whatsapp://send?text=" + System.Net.WebUtility.UrlEncode(text + Environment.NewLine + link), Share(ShareDestination.WhatsApp).Data.ToString());
            // The mail URI is unescaped before comparing; the body has a blank line between the
            // text and the link.
            Assert.Equal("mailto:?subject=" + AppResources.FbShareEmailSubject + "&body=" + text + Environment.NewLine + Environment.NewLine + link,
                Uri.UnescapeDataString(Share(ShareDestination.Email).Data.ToString()));
            // The general share sheet sends ACTION_SEND with text and link in EXTRA_TEXT.
            var sheet = Share(ShareDestination.Apps);
            Assert.Equal((Android.Content.Intent.ActionSend, text + Environment.NewLine + link), (sheet.Action, sheet.GetStringExtra(Android.Content.Intent.ExtraText)));

            var intents = DeviceState.ShownIntents.Count;
            // The review button's label includes the store name, so it is formatted the same way
            // to find it.
            TapButton(page, string.Format(AppResources.FbLeaveReviewInStore, "Google Play"));
            Assert.Equal("market://details?id=" + Android.App.Application.Context.PackageName, Intents(intents).Single().Data.ToString());
            // Resets the disabled flag for the other tests.
            DbHelper.SetSetting("RateHelperDisabled", false);
            Back();
            Open(MenuType.MainPage);
        }

        [Fact]
        public void SupportMailCarriesTheDeviceAndAppDetails()
        {
            Open(MenuType.Feedback);
            TapButton(Top(), AppResources.FbProblemWithApp);
            Settle(() => Top() is SendFeedback);
            Assert.IsType<SendFeedback>(Top());
            Assert.Contains(AppResources.FbSendInfo, Screen());
            var intents = DeviceState.ShownIntents.Count;
            TapButton(Top(), AppResources.FbWriteEmail);
            // Unescapes the mail URI so subject and body can be compared as plain text.
            var mail = Uri.UnescapeDataString(Intents(intents).Single().Data.ToString());
            Assert.StartsWith("mailto:support@mail.example?subject=" + AppResources.FeedbackEmailTitle + " [Android]&body=", mail);
            // The body lists the test device's display in pixels and dp, with its density values.
            Assert.Contains("Display: 1080x1920 px, 360x640 dp, d: 3, dd: Xxhigh", mail);
            Assert.Contains("Id: " + Android.App.Application.Context.PackageName, mail);
            Assert.Contains("Locale: en", mail);
            // Writing a support mail also disables the rate reminder, and the next line resets it.
            Assert.True(DbHelper.GetSetting("RateHelperDisabled", false));
            DbHelper.SetSetting("RateHelperDisabled", false);
            Back();
            Open(MenuType.MainPage);
        }

        [Fact]
        public void GoProRefusesThePromoCodeFindsNothingToRestoreAndStaysLocked()
        {
            var page = Open(MenuType.GoProPage);
            Assert.IsType<GoProPage>(page);
            var shown = DeviceState.Shown.Count;
            // Enters a code that the app refuses.
            StartedApp.Run(() => All<Editor>(page).First().Text = "FREE-PRO-2026");
            Click(page, AppResources.SubmitText);
            // Checking the code is asynchronous, so the test waits for an alert before looking for
            // the refusal message.
            Settle(() => DeviceState.Shown.Skip(shown).Any(l => l.StartsWith("[alert]")));
            Assert.Contains(DeviceState.Shown.Skip(shown), l => l.Contains(AppResources.PromoCodeInvalid));
            shown = DeviceState.Shown.Count;
            // Restoring finds no purchase and also answers with an alert.
            Click(page, AppResources.RestorePurchases);
            Settle(() => DeviceState.Shown.Skip(shown).Any(l => l.StartsWith("[alert]")));
            Assert.Contains(DeviceState.Shown.Skip(shown), l => l.Contains(AppResources.RestorePurchasesNothing));
            // Still locked: the setting is unset, ads stay and Submit stays open.
            Assert.False(App.FullVersion);
            Assert.False(DbHelper.GetSetting("FullVersion", false));
            Assert.All(All<BatteryStatusXamarin.Ads.Ads>(page), ads => Assert.True(ads.IsVisible));
            Assert.True(All<Button>(page).First(b => b.Text == AppResources.SubmitText).IsEnabled);

            // The go-pro box opens the full version's store listing.
            var intents = DeviceState.ShownIntents.Count;
            // The go-pro box opens a store listing, whose id is not checked.
            TapButton(page, AppResources.FbSwitchToPro);
            Settle(() => Intents(intents).Any());
            Assert.StartsWith("market://details?id=", Intents(intents).Single().Data.ToString());
            Open(MenuType.MainPage);
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensFeedbackAndThePrivacyPolicy()
        {
            var page = Open(MenuType.About);
            Assert.IsType<About>(page);
            // The about page shows the version and author.
            Assert.Contains(AppResources.Version + " 1.2.4", Screen());
            Assert.Contains(AppResources.Author, Screen());
            var intents = DeviceState.ShownIntents.Count;
            // The privacy policy button opens its web page through an intent.
            TapButton(page, AppResources.PrivacyPolicy);
            Assert.Equal("http://privacy.example/mobile/bs/privacy_bs_android.html", Intents(intents).Single().Data.ToString());
            TapButton(page, AppResources.Feedback);
            // The Feedback button navigates asynchronously.
            Settle(() => Top() is Feedback);
            Assert.IsType<Feedback>(Top());
            // Navigating from About also moves the drawer selection to Feedback.
            Assert.Equal(MenuType.Feedback, App.Locator.NavigationBar.SelectedPageItem.MenuType);
            Open(MenuType.MainPage);
        }
    }
}
