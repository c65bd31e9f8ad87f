/*
 * Drives the started Android app through its screens as a user would and checks what the screen,
 * the view models, the database and the device state show afterwards. Each helper runs its UI
 * change on the app's thread through StartedApp.Run and then calls Settle, which sleeps briefly
 * and passes through that thread again before the caller asserts. Dashboard brings the app back to
 * the bare main page by pressing Back until no modal page, open drawer or full shortcut panel is
 * left, and many tests call it again at the end for the next test. SeedLog replaces the log rows
 * and makes the log service reread them, while DeviceState sets battery level, charger, status,
 * permissions and other device values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.Net.Wifi;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid;
using BatteryStatusXamarin.Droid.Adapters;
using BatteryStatusXamarin.Droid.Renderers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages;
using BatteryStatusXamarin.Pages.Controls;
using BatteryStatusXamarin.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using Shared.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static BatteryStatus.Tests.StartedApp;
using Application = Xamarin.Forms.Application;
using ListView = Android.Widget.ListView;
using TextView = Android.Widget.TextView;
using Settings = Android.Provider.Settings;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// The dashboard, the drawer and the pages behind it, driven on the started app as the
    /// user drives them: drawer taps, buttons, tiles, pickers, swipes and Back; the device plays the battery.
    /// </summary>
    public class ScreensDashboardTests
    {
        /// <summary>
        /// The no-break space that formatted durations put between the number and the unit.
        /// </summary>
        const string Nb = "\u00A0";

        // ---------- driving the app ----------

        static void Settle(int millis = 150)
        {
            // The sleep lets timers and async work fire; the empty Run then passes through the
            // app's thread once more before the caller asserts.
            System.Threading.Thread.Sleep(millis);
            StartedApp.Run(() => { });
        }

        /// <summary>The started app on its bare dashboard: loaded, every page, panel and the drawer closed.</summary>
        static void Dashboard()
        {
            StartedApp.Start();
            // Waits until the navigation bar view exists, since the drawer helpers search inside
            // it.
            WaitFor(() => App.Locator.NavigationBar.View != null);
            // At most eight Back presses, stopping as soon as no modal page, open drawer or full
            // shortcut panel remains; the cap keeps a screen that won't close from looping
            // forever.
            for (int i = 0; i < 8 && (Application.Current.MainPage.Navigation.ModalStack.Count > 0 || App.Locator.NavigationBar.Opened || App.Locator.Main.ShortcutsFullPanelIsVisible); i++)
                Back();
        }

        /// <summary>A tap on a drawer item: the drawer's list selects it (as its renderer does on a click).</summary>
        static void Drawer(MenuType type)
        {
            // Single throws unless the drawer view holds exactly one ListNavEx.
            var list = All(App.Locator.NavigationBar.View).OfType<ListNavEx>().Single();
            // Selects the first menu item of that type; if no item matches, First throws.
            StartedApp.Run(() => list.SelectedItem = App.Locator.NavigationBar.MenuItems.First(m => m.MenuType == type));
            Settle();
        }

        static void Tap(View view)
        {
            // Sends a tap through the view's first TapGestureRecognizer; a view without one makes
            // First throw.
            StartedApp.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
            Settle();
        }

        static void Click(string styleId)
        {
            // Searches every view on the top page for the first button whose StyleId matches.
            var button = All(Top()).OfType<Button>().First(b => b.StyleId == styleId);
            StartedApp.Run(() => button.SendClicked());
            Settle();
        }

        /// <summary>
        /// Looks the name up on the top page and casts the result; a view of another type throws on
        /// the cast.
        /// </summary>
        static T Named<T>(string name) => (T)Top().FindByName(name);

        /// <summary>
        /// The dashboard's content is the Content of the ContentView named MainContent on the main
        /// page.
        /// </summary>
        static MainPageContent DashboardContent() => (MainPageContent)((ContentView)Application.Current.MainPage.FindByName("MainContent")).Content;

        /// <summary>The log holds exactly these rows (times local); the device side rereads it, as after a data deletion.</summary>
        static void SeedLog(params LogItem[] rows)
        {
            StartedApp.Run(() =>
            {
                // The order matters: delete, add, then ReloadWholeLog, so the log service drops
                // what it held and sees only these rows.
                LogHelper.DeleteAllData();
                LogHelper.AddEntries(rows.ToList());
                DependencyService.Get<ILogService>().ReloadWholeLog();
            });
        }

        /// <summary>
        /// Defaults: power source 0, charging state 0, 25 degrees, 4 V and an empty network; times
        /// count back from now, so ranges such as the last 24 hours stay stable.
        /// </summary>
        static LogItem Row(double minutesAgo, int percent, int source = 0, int state = 0, double temperature = 25) =>
            new LogItem { Time = DateTime.Now.AddMinutes(-minutesAgo), Percent = percent, PowerSource = source, ChargingState = state, Temperature = temperature, Voltage = 4, Network = "" };

        /// <summary>On battery at 76 % two hours ago after a full charge, falling 1 % every 10 minutes to 64 % now.</summary>
        static void SeedDischargeFrom76To64()
        {
            // The full row 180 minutes ago is put before the falling rows, and the screens later
            // show 2 hours since the charge, the age of the first battery row.
            SeedLog(Enumerable.Range(0, 13).Select(i => Row(120 - 10 * i, 76 - i)).Prepend(Row(180, 100, 1, 2)).ToArray());
            // The device reports 64 %, unplugged, with status 3, matching the newest row.
            DeviceState.SetBattery(level: 64, plugged: 0, status: 3);
        }

        static void Tick(bool internet, bool video, bool music)
        {
            // The calibration page's three checkboxes, in order: internet, video, music.
            var boxes = All(Top()).OfType<BatteryStatusXamarin.CustomControls.CheckBox>().ToList();
            StartedApp.Run(() => { boxes[0].IsChecked = internet; boxes[1].IsChecked = video; boxes[2].IsChecked = music; });
        }

        static void RefreshTap()
        {
            // The dashboard test taps RightPanel2 and then gives the recomputed stats 300 ms to
            // arrive.
            Tap((View)DashboardContent().FindByName("RightPanel2"));
            Settle(300);
        }

        [Fact]
        public void DashboardShowsLevelTimeLeftRateAndSinceChargeFromTheLog()
        {
            Dashboard();
            DefaultSettings();
            SeedDischargeFrom76To64();
            RefreshTap();
            // 12 % lost in 120 minutes is 6 % per hour, and 64 % at that rate lasts 10 h 40 min.
            var timeLeft = "10" + Nb + AppResources.Hour3 + AppResources.Comma + "40" + Nb + AppResources.Minute3;
            // the fill colour follows once the main page's chart is done
            WaitFor(() => App.Locator.Main.StatsTimeLeft == timeLeft && App.Locator.Main.BatteryFillColor == GlobalConstants.OrangeColor);

            var screen = StartedApp.Screen();
            // The first screen line names the top page.
            Assert.Equal("[screen] BatteryStatusXamarin.Pages.MainPage", screen[0]);
            var texts = screen.Select(l => l.Trim()).ToList();
            Assert.Contains("64%", texts);
            Assert.Contains(AppResources.StatsTimeLeft, texts);
            Assert.Contains(timeLeft, texts);
            Assert.Contains(AppResources.StatsCurrentDischargingRate, texts);
            Assert.Contains("6% " + AppResources.StatsChargingRatePerHour, texts);
            Assert.Contains("2" + Nb + AppResources.Hour2, texts);
            // Orange because 64 lies between the default thresholds 35 and 70.
            Assert.Equal(GlobalConstants.OrangeColor, App.Locator.Main.BatteryFillColor);
        }

        [Fact]
        public void ShortcutTilesToggleTheDeviceAndShowItsState()
        {
            Dashboard();
            // Write-settings permission is granted, and any camera status left over from another
            // test is removed, so these tiles act directly.
            DeviceState.CanWriteSettings = true;
            PermissionsImplementation.Current.Statuses.Remove(Permission.Camera);
            var context = Android.App.Application.Context;
            var resolver = context.ContentResolver;
            var wifi = (WifiManager)context.GetSystemService(Context.WifiService);
            var audio = (AudioManager)context.GetSystemService(Context.AudioService);
            // Known starting values: normal ringer, manual brightness at 100 and a 30 s screen
            // timeout; the brightness and timeout checks below depend on them.
            StartedApp.Run(() =>
            {
                audio.RingerMode = RingerMode.Normal;
                Settings.System.PutInt(resolver, Settings.System.ScreenBrightnessMode, 0);
                Settings.System.PutInt(resolver, Settings.System.ScreenBrightness, 100);
                Settings.System.PutInt(resolver, Settings.System.ScreenOffTimeout, 30000);
            });
            var main = App.Locator.Main;
            Shortcut Tile(SettingShortcut id) => main.ShortcutsList.First(s => s.Id == id);
            // Runs the same command a tile tap runs, then settles.
            void TapTile(SettingShortcut id) { StartedApp.Run(() => main.ShortcutCmd.Execute(id)); Settle(); }

            // A 360 dp phone shows four tiles under the chart.
            Assert.Equal(new[] { SettingShortcut.Wifi, SettingShortcut.ModeCurrent, SettingShortcut.Sound, SettingShortcut.Flashlight },
                ((StackLayout)DashboardContent().FindByName("shortcutsPanel")).Children.Select(t => ((Shortcut)t.BindingContext).Id));

            // Wi-Fi's starting state isn't set, so it is read first and each toggle is tapped
            // twice to restore it.
            var wifiWasOn = wifi.IsWifiEnabled;
            TapTile(SettingShortcut.Wifi);
            Assert.Equal(!wifiWasOn, wifi.IsWifiEnabled);
            // The tile colour shows the new state: active when Wi-Fi is now on, the plain
            // background when it is now off.
            Assert.Equal(wifiWasOn ? GlobalConstants.SettingBgColor : GlobalConstants.SettingActiveColor, Tile(SettingShortcut.Wifi).Color);
            TapTile(SettingShortcut.Wifi);
            Assert.Equal(wifiWasOn, wifi.IsWifiEnabled);

            var bluetoothWasOn = BluetoothAdapter.DefaultAdapter.IsEnabled;
            TapTile(SettingShortcut.Bluetooth);
            Assert.Equal(!bluetoothWasOn, BluetoothAdapter.DefaultAdapter.IsEnabled);
            // SettingValue is 1 when Bluetooth is now on and 0 when off; the second tap restores
            // it.
            Assert.Equal(bluetoothWasOn ? 0 : 1, Tile(SettingShortcut.Bluetooth).SettingValue);
            TapTile(SettingShortcut.Bluetooth);

            // Sound cycles from normal to vibrate to mute and back to normal, and the icon follows
            // each step.
            TapTile(SettingShortcut.Sound);
            Assert.Equal(RingerMode.Vibrate, audio.RingerMode);
            Assert.Equal("ic_sound_vibrate_white.png", Tile(SettingShortcut.Sound).Icon);
            TapTile(SettingShortcut.Sound);
            Assert.Equal("ic_sound_mute_white.png", Tile(SettingShortcut.Sound).Icon);
            TapTile(SettingShortcut.Sound);
            Assert.Equal(RingerMode.Normal, audio.RingerMode);

            // From 100 one tap sets brightness to 128, shown with the 50 % icon and a bar width of
            // 25.
            TapTile(SettingShortcut.Brightness);
            Assert.Equal(128, Settings.System.GetInt(resolver, Settings.System.ScreenBrightness));
            Assert.Equal("ic_brightness_50_white.png", Tile(SettingShortcut.Brightness).Icon);
            Assert.Equal(25, Tile(SettingShortcut.Brightness).Bg2Width);

            var rotation = Settings.System.GetInt(resolver, Settings.System.AccelerometerRotation);
            TapTile(SettingShortcut.AutoRotate);
            // 1 - rotation flips between 0 and 1 whichever way it started; the second tap restores
            // it.
            Assert.Equal(1 - rotation, Settings.System.GetInt(resolver, Settings.System.AccelerometerRotation));
            Assert.Equal(1 - rotation, Tile(SettingShortcut.AutoRotate).SettingValue);
            TapTile(SettingShortcut.AutoRotate);

            TapTile(SettingShortcut.SleepTimeout);
            // From 30000 ms one tap sets 60000 ms, shown as 1 m.
            Assert.Equal(60000, Settings.System.GetInt(resolver, Settings.System.ScreenOffTimeout));
            Assert.Equal("1 " + AppResources.MinuteFirstLetter, Tile(SettingShortcut.SleepTimeout).ExtraText);

            TapTile(SettingShortcut.Flashlight);
            Assert.True(DeviceState.TorchOn);
            Assert.Equal(GlobalConstants.SettingActiveColor, Tile(SettingShortcut.Flashlight).Color);
            TapTile(SettingShortcut.Flashlight);
            Assert.False(DeviceState.TorchOn);

            TapTile(SettingShortcut.InternalStorage);
            // Internal storage opens the system settings screen, seen as the action of the last
            // shown intent.
            Assert.Equal(Settings.ActionInternalStorageSettings, DeviceState.ShownIntents.Last().Action);

            // Back closes the full panel and leaves the app on the dashboard.
            StartedApp.Run(() => main.ShowShortcutsFullPanelCmd.Execute(null));
            Assert.Contains("  " + AppResources.ShortcutsHeader, StartedApp.Screen());
            Back();
            Assert.False(main.ShortcutsFullPanelIsVisible);
            Assert.DoesNotContain("  " + AppResources.ShortcutsHeader, StartedApp.Screen());
        }

        [Fact]
        public void DrawerOpensEachPageBatteryUsageShowsTheSystemScreenAndBackCloses()
        {
            Dashboard();
            var bar = App.Locator.NavigationBar;
            // The drawer button is the grid that has a gesture recognizer and holds the
            // ic_drawer.png image.
            Tap(All(DashboardContent()).OfType<Grid>().First(g => g.GestureRecognizers.Count > 0
                && g.Children.OfType<Image>().Any(i => (i.Source as FileImageSource)?.File == "ic_drawer.png")));
            Settle(300);
            Assert.True(bar.Opened);
            Back();
            Settle(300);
            Assert.False(bar.Opened);

            // Each page opens as the single modal page, its class named like the menu type and
            // marked selected in the drawer, so opening one replaces the previous page instead of
            // stacking on it.
            foreach (var type in new[] { MenuType.ActivitiesBatteryUsage, MenuType.Statistics, MenuType.Log, MenuType.Charts, MenuType.CustomModes,
                                         MenuType.Settings, MenuType.Feedback, MenuType.GoProPage, MenuType.About })
            {
                Drawer(type);
                Assert.Equal(type.ToString(), Top().GetType().Name);
                Assert.Single(Application.Current.MainPage.Navigation.ModalStack);
                Assert.Equal(type, bar.SelectedPageItem.MenuType);
            }

            var shown = DeviceState.ShownIntents.Count;
            // Battery usage shows exactly one system power-usage intent and leaves the About page
            // and the drawer selection as they were.
            Drawer(MenuType.BatteryUsage);
            Assert.Equal(Intent.ActionPowerUsageSummary, DeviceState.ShownIntents.Skip(shown).Single().Action);
            Assert.Equal(nameof(About), Top().GetType().Name);
            Assert.Equal(MenuType.About, bar.SelectedPageItem.MenuType);

            Drawer(MenuType.Log);
            Assert.Equal(nameof(BatteryStatusXamarin.Pages.Log), Top().GetType().Name);
            Back();
            // After Back the selection returns to MainPage asynchronously, hence the wait.
            WaitFor(() => bar.SelectedPageItem.MenuType == MenuType.MainPage);
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            Assert.Equal(MenuType.MainPage, bar.SelectedPageItem.MenuType);
            Assert.Equal("[screen] BatteryStatusXamarin.Pages.MainPage", StartedApp.Screen()[0]);
        }

        [Fact]
        public void FullChartShowsTheChosenTypeAndRangeAndBackRestoresPortrait()
        {
            Dashboard();
            DefaultSettings();
            // Rows 70, 60, 40, 39.75 and 10 minutes ago plus one 30 hours ago; range 2, the last
            // 24 hours, keeps the five recent ones.
            SeedLog(Row(70, 80, temperature: 30), Row(60, 80, temperature: 31), Row(40, 77, temperature: 31.5), Row(39.75, 76), Row(10, 75), Row(60 * 30, 90));
            var chart = App.Locator.MainChart;
            var display = DependencyService.Get<IDisplay>();

            Tap(All(DashboardContent()).OfType<Grid>().First(g => g.StyleId == "MainChart"));
            Assert.Equal(nameof(MainChartPage), Top().GetType().Name);
            // The full chart turns the display to landscape; Back at the end turns it back to
            // portrait.
            Assert.Equal(BatteryStatusXamarin.Services.Orientation.Landscape, display.Orientation);
            StartedApp.Run(() => { Named<Picker>("chartTypePicker").SelectedIndex = 0; Named<Picker>("dateRangePicker").SelectedIndex = 2; });
            WaitFor(() => chart.LogRate.Count == 5 && chart.LeftAxisTitle == AppResources.Percent.ToLower());
            // Rates are rounded to six places before comparison to absorb floating-point error.
            Assert.Equal(new double[] { 0, 0, -6, 0, -4 }, chart.LogRate.Select(p => Math.Round(p.YValue, 6)));
            Assert.Equal(AppResources.Rate.ToLower(), chart.RightAxisTitle);
            WaitFor(() => ((Grid)Top().FindByName("chart")).Children.Count > 0);
            var rateAxis = (NumericalAxis)((CartesianSeries)((Grid)Top().FindByName("chart")).Children.OfType<MainChartEx>().Single().Series[1]).YAxis;
            // The rate axis spans -11 to 5 around rates that run from -6 to 0.
            Assert.Equal(-11, rateAxis.Minimum.Value, 3);
            Assert.Equal(5, rateAxis.Maximum.Value, 3);

            // Scale index 1 shows the first row's 30 degrees as 86, which is 30 × 9/5 + 32.
            App.Locator.SettingsGeneral.TemperatureScaleSelectedIndex = 1;
            StartedApp.Run(() => Named<Picker>("chartTypePicker").SelectedIndex = 1);
            WaitFor(() => chart.LeftAxisTitle == AppResources.Temperature.ToLower() && chart.LogPercent.Count == 5);
            Assert.Equal(86, chart.LogPercent[0].YValue);
            Assert.Equal(AppResources.Variation.ToLower(), chart.RightAxisTitle);
            // Set back to index 0 so later tests see the default scale.
            App.Locator.SettingsGeneral.TemperatureScaleSelectedIndex = 0;
            // Range 5 also takes in the row from 30 hours ago, giving six points.
            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 5);
            WaitFor(() => chart.LogPercent.Count == 6);
            Assert.Equal(6, chart.LogPercent.Count);
            Assert.Contains("  " + AppResources.ChartType, StartedApp.Screen());

            Back();
            Assert.Equal(BatteryStatusXamarin.Services.Orientation.Portrait, display.Orientation);
            Assert.Equal(nameof(MainPage), Top().GetType().Name);
        }

        [Fact]
        public void CustomRangeRedrawsOnOkAndCancelRestoresTheRangeAndDates()
        {
            Dashboard();
            // Rows 5 days, 2 days, 1 day and 10 minutes ago.
            SeedLog(Row(60 * 24 * 5, 90), Row(60 * 24 * 2, 80), Row(60 * 24, 70), Row(10, 60));
            var chart = App.Locator.MainChart;
            Tap(All(DashboardContent()).OfType<Grid>().First(g => g.StyleId == "MainChart"));
            // Range 3, the last 48 hours, holds the two newest rows, 70 and 60.
            StartedApp.Run(() => { Named<Picker>("chartTypePicker").SelectedIndex = 0; Named<Picker>("dateRangePicker").SelectedIndex = 3; });
            WaitFor(() => chart.LogPercent.Count == 2);

            // Index 10 opens the custom date range page instead of redrawing.
            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 10);
            Settle();
            Assert.Equal(nameof(DateRangeSelector), Top().GetType().Name);
            Assert.Contains("  " + AppResources.okLowerCase, StartedApp.Screen());
            StartedApp.Run(() => { Named<DatePicker>("datePickerStart").Date = DateTime.Today.AddDays(-6); Named<DatePicker>("datePickerEnd").Date = DateTime.Today.AddDays(-1); });
            // Changing the dates alone doesn't redraw: the chart still shows 70 and 60 until OK is
            // pressed.
            Assert.Equal(new double[] { 70, 60 }, chart.LogPercent.Select(p => p.YValue));
            StartedApp.Run(() => All(Top()).OfType<Button>().First(b => b.Text == AppResources.okLowerCase).SendClicked());
            // From six days ago to yesterday the chart holds the 5- and 2-day-old rows, 90 and 80.
            WaitFor(() => chart.LogPercent.Count == 2 && chart.LogPercent[0].YValue == 90);
            Assert.Equal(new double[] { 90, 80 }, chart.LogPercent.Select(p => p.YValue));
            Assert.Equal(nameof(MainChartPage), Top().GetType().Name);
            // The custom choice is stored under DateRangeSelectedIndex1.
            Assert.Equal(10, DbHelper.GetSetting("DateRangeSelectedIndex1", -1));

            // Choosing 2 first gives Cancel a range to return to; Cancel must restore 2 and the
            // earlier custom dates, not the start date picked next.
            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 2);
            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 10);
            Settle();
            StartedApp.Run(() => Named<DatePicker>("datePickerStart").Date = DateTime.Today.AddDays(-10));
            StartedApp.Run(() => All(Top()).OfType<Button>().First(b => b.Text == AppResources.cancelLoweCase).SendClicked());
            Settle();
            Assert.Equal(nameof(MainChartPage), Top().GetType().Name);
            Assert.Equal(2, chart.DateRangeSelectedIndex);
            Assert.Equal(DateTime.Today.AddDays(-6), chart.CustomStartDate);
            Assert.Equal(DateTime.Today.AddDays(-1), chart.CustomEndDate);
            // Closes the chart page for the tests that follow.
            Dashboard();
        }

        [Fact]
        public void LogListsTheChosenRangeNewestFirstWithRates()
        {
            Dashboard();
            // The same recent rows as the chart test plus one three days old, which range 2 leaves
            // out.
            SeedLog(Row(60 * 24 * 3, 95), Row(70, 80), Row(60, 80), Row(40, 77), Row(39.75, 76), Row(10, 75));
            Drawer(MenuType.Log);
            var log = App.Locator.Log;
            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 2);
            WaitFor(() => log.Logs2.Count == 5);

            // Newest first.
            Assert.Equal(new[] { 75, 76, 77, 80, 80 }, log.Logs2.Select(l => l.Percent));
            // The same rates as the chart, listed newest first.
            Assert.Equal(new double[] { -4, 0, -6, 0, 0 }, log.Logs2.Select(l => Math.Round(l.PercentChange, 6)));
            // Row backgrounds alternate, starting with #3b3b3b.
            Assert.Equal(new[] { "#3b3b3b", "#333333", "#3b3b3b", "#333333", "#3b3b3b" }.Select(Color.FromHex), log.Logs2.Select(l => l.Background));

            StartedApp.Run(() => Named<Picker>("dateRangePicker").SelectedIndex = 5);
            WaitFor(() => log.Logs2.Count == 6);
            Assert.Equal(95, log.Logs2.Last().Percent);
            Assert.Contains("  " + AppResources.LogHeader, StartedApp.Screen());
            Dashboard();
        }

        [Fact]
        public void ChartsSwipeThroughAllSevenAndThePickersChangeChargingSpeed()
        {
            Dashboard();
            Drawer(MenuType.Charts);
            var charts = App.Locator.Charts;
            // 6 h on battery, about 2 h on AC (70 -> 73 % in 3, 3 and 4 minutes, then 99 -> 100 % and full with it), 1 h on USB, 1 h on battery.
            SeedLog(Enumerable.Range(0, 7).Select(i => Row(600 - 60 * i, 100 - 5 * i)).Concat(new[] {
                Row(239, 70, 1, 1), Row(236, 71, 1, 1), Row(233, 72, 1, 1), Row(229, 73, 1, 1), Row(123, 99, 1, 1), Row(120, 100, 1, 2),
                Row(119, 100, 2, 2), Row(60, 100, 2, 2), Row(59, 100) }).ToArray());
            DeviceState.SetBattery(level: 96, plugged: 0, status: 3);
            WaitFor(() => charts.ChartPowerSourceItems.Count == 3);
            // Of the 10 logged hours, 7 were on battery (600 to 240 and 59 to now), 2 on AC and 1
            // on USB, giving 0.7, 0.2 and 0.1.
            Assert.Equal(new[] { 0.7, 0.2, 0.1 }, charts.ChartPowerSourceItems.Select(p => p.YValue));
            Assert.Equal(AppResources.ChartPowerSourceHeader, charts.ChartTitle);
            // Leaving the app and coming back keeps the page bound to its charts.
            DeviceState.Home();
            DeviceState.Launch(typeof(MainActivity));
            Settle();
            Assert.Contains("  " + AppResources.ChartPowerSourceHeader, StartedApp.Screen());

            var titles = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                // A right-to-left swipe at mid height moves to the next chart; each wait holds
                // until the title differs from the last one seen.
                StartedApp.Run(() => DeviceState.Swipe(900, 1000, 200, 1000));
                WaitFor(() => charts.ChartTitle != (titles.LastOrDefault() ?? AppResources.ChartPowerSourceHeader));
                titles.Add(charts.ChartTitle);
            }
            Assert.Equal(new[] { AppResources.ChartBatteryDrainsHeader, AppResources.ChartBatteryUsageComparisonHeader, AppResources.ChartDischargeByWeekdayHeader,
                AppResources.ChartSettingsInfluenceHeader, AppResources.ChartDischargeByHourHeader, AppResources.StatsAverageChargingRate.ToLower(),
                AppResources.ChartPowerSourceHeader }, titles);
            // One swipe back lands on the charging-speed chart, the one that shows its pickers.
            StartedApp.Run(() => DeviceState.Swipe(200, 1000, 900, 1000));
            WaitFor(() => charts.IsChartChargingSpeedTypePickerVisible);
            Assert.Contains("  " + AppResources.StatsAverageChargingRate.ToLower(), StartedApp.Screen());

            // Minutes per percent from the AC rows: 239 to 236 is 3, 236 to 233 is 3, and 233 to
            // 229 is 4.
            Assert.Equal(new[] { 3.0, 3, 4 }, new[] { 71, 72, 73 }.Select(p => Math.Round(charts.ChartChargingSpeedItems.First(c => Equals(c.XValue, p)).YValue, 6)));
            StartedApp.Run(() => Named<Picker>("chartChargingSpeedAxisTypePicker").SelectedIndex = 1);
            // Axis type 1 turns minutes per percent into percent per hour: 60 / 3 = 20 and 60 / 4
            // = 15; the battery-full entry stays 0.
            Assert.Equal(new[] { 20.0, 20, 15 }, new[] { 71, 72, 73 }.Select(p => Math.Round(charts.ChartChargingSpeedItems.First(c => Equals(c.XValue, p)).YValue, 6)));
            Assert.Equal(0, charts.ChartChargingSpeedItems.Single(c => Equals(c.XValue, AppResources.BatteryFull)).YValue);
            Assert.Equal($"% / {AppResources.Hour1}", charts.ChartChargingSpeedAxis2Title);
            // Type 2 draws in blue and has no positive values for this log.
            StartedApp.Run(() => Named<Picker>("chartChargingSpeedTypePicker").SelectedIndex = 2);
            Assert.Equal(Color.FromHex("#0099FF"), charts.ChartChargingSpeedStrokeColor);
            Assert.DoesNotContain(charts.ChartChargingSpeedItems, c => c.YValue > 0);
            // Both pickers are put back to type 1 and axis 0 so later tests start from them.
            StartedApp.Run(() => { Named<Picker>("chartChargingSpeedTypePicker").SelectedIndex = 1; Named<Picker>("chartChargingSpeedAxisTypePicker").SelectedIndex = 0; });
            Dashboard();
        }

        [Fact]
        public void StatisticsShowTheRatesOfTheLog()
        {
            Dashboard();
            DefaultSettings();
            SeedDischargeFrom76To64();
            Drawer(MenuType.Statistics);
            var perHour = "% " + AppResources.StatsChargingRatePerHour;
            // Waits for all five stats and for the current rate of 6 % per hour.
            WaitFor(() => App.Locator.Stats.Stats.Count == 5 && App.Locator.Stats.Stats[1].Value == "6" + perHour);

            var screen = StartedApp.Screen().Select(l => l.Trim()).ToList();
            Assert.Equal("[screen] BatteryStatusXamarin.Pages.Statistics", screen[0]);
            // After the title line, the screen lists each label followed by its value.
            Assert.Equal(new[] { AppResources.StatsTimeSinceLastCharge, "2" + Nb + AppResources.Hour2, AppResources.StatsCurrentDischargingRate, "6" + perHour,
                AppResources.StatsAverageDischargingRate, "6" + perHour }, screen.Skip(1).Take(6));
            Dashboard();
        }

        [Fact]
        public void ActivitiesShowTheTimeLeftAtTheLevelAndFollowIt()
        {
            Dashboard();
            DefaultSettings();
            DbHelper.DeleteCalibrationTests();
            DeviceState.SetBattery(level: 80, plugged: 0, status: 3);
            Drawer(MenuType.ActivitiesBatteryUsage);
            // With the calibration tests deleted and the battery at 80 %, video shows 4 h 26 m.
            WaitFor(() => StartedApp.Screen().Contains("  4h 26m"));

            var screen = StartedApp.Screen();
            foreach (var (activity, time) in new[] { (AppResources.ActivityVideo, "4h 26m"), (AppResources.ActivityInternet, "3h 20m"),
                (AppResources.ActivityReading, "5h 20m"), (AppResources.ActivityGames2d, "1h 20m"), (AppResources.ActivityGames3d, "0h 50m"), (AppResources.ActivityGPS, "0h 40m") })
                Assert.Equal("  " + time, screen[screen.IndexOf("  " + activity) + 1]);
            Assert.Contains("  " + AppResources.CalibrateActivitiesHeader, screen);

            // At 40 %, half the level, video drops to 2 h 13 m, half of 266 minutes rounded down.
            DeviceState.SetBattery(level: 40);
            WaitFor(() => StartedApp.Screen().Contains("  2h 13m"));
            screen = StartedApp.Screen();
            Assert.Equal("  2h 13m", screen[screen.IndexOf("  " + AppResources.ActivityVideo) + 1]);
            Dashboard();
        }

        [Fact]
        public async System.Threading.Tasks.Task CalibrationMeasuresTheDropSavesAndSharesTheResult()
        {
            Dashboard();
            DbHelper.DeleteCalibrationTests();
            DeviceState.SetBattery(level: 60, plugged: 0, status: 3);
            Drawer(MenuType.ActivitiesBatteryUsage);
            var activity = App.Locator.Activity;
            Click("CalibrateBtn");
            Assert.Equal(nameof(CalibrateActivities), Top().GetType().Name);
            Tick(internet: false, video: false, music: true);
            // With only music ticked, a test may start between 30 and 99 %.
            Assert.Contains("  " + string.Format(AppResources.CalibrationBatteryLevel, 30, 99), StartedApp.Screen());

            Click("CalibrationStartBtn");
            Assert.Equal(nameof(CalibrationTests), Top().GetType().Name);
            Assert.Contains("  " + AppResources.CalibrationTestMusic, StartedApp.Screen());
            // Reflection on the view model's private countdown lets the test shorten the 30-minute
            // test.
            var testTimeLeft = typeof(BatteryStatusXamarin.ViewModel.ActivityViewModel).GetField("_testTimeLeft", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Ten minutes pass before the first drop, where the measurement begins.
            StartedApp.Run(() => testTimeLeft.SetValue(activity, TimeSpan.FromMinutes(20)));
            // A drop from 60 to 59 and then to 55 is counted as 4 % used.
            DeviceState.SetBattery(level: 59);
            Settle(1200);
            DeviceState.SetBattery(level: 55);
            // Waits until the view model has counted the drop.
            WaitFor(() => activity.BatteryUsed == 4);
            Assert.Contains("  4%", StartedApp.Screen());

            // The 30 minutes of the test pass.
            testTimeLeft.SetValue(activity, TimeSpan.FromSeconds(1));
            WaitFor(() => Top() is CalibrationResults);
            Assert.Contains("  " + AppResources.ActivityMusic, StartedApp.Screen());
            var saved = DbHelper.GetCalibrationTests().Single();
            // Saved as Music with 4 %, marked shared, with a duration of 1 to 30.
            Assert.Equal(("Music", 4, true), (saved.Name, saved.Value, saved.Shared));
            Assert.InRange(saved.Duration, 1, 30);
            var device = DependencyService.Get<IDevice>();
            // The shared result is read back from the service for this device's manufacturer,
            // model and SDK version.
            Assert.Equal(4, (await BatteryStatusWcf.GetCalibrationResultAsync(device.Manufacturer, device.Model, (int)device.SdkVersion))["Music"].Item1);

            Back();
            // Back on the calibration page, it still reads not yet calibrated, since only one of
            // the three tests exists.
            Assert.Contains("  " + AppResources.CalibrationNotYetText, StartedApp.Screen());
            Dashboard();
            // Removes the saved test so later tests start without calibration data.
            DbHelper.DeleteCalibrationTests();
        }

        [Fact]
        public void CalibrationResultsListTheStoredTestsAndDeleteOne()
        {
            Dashboard();
            DbHelper.DeleteCalibrationTests();
            DbHelper.SetCalibrationTest("Video", 4, 1693);
            DbHelper.SetCalibrationTest("Internet", 5, 3725);
            // The temporary MusicTmp entry is not listed as Music.
            DbHelper.SetCalibrationTestTmp("MusicTmp", 6, 1800);
            Drawer(MenuType.ActivitiesBatteryUsage);
            Click("CalibrationResultsBtn");

            var screen = StartedApp.Screen();
            Assert.Equal("[screen] BatteryStatusXamarin.Pages.CalibrationResults", screen[0]);
            Assert.Equal(new[] { AppResources.ActivityVideo, "28" + Nb + AppResources.Minute3, AppResources.ActivityInternet, "2" + Nb + AppResources.Minute2 },
                screen.Skip(1).Take(4).Select(l => l.Trim()));
            Assert.DoesNotContain("  " + AppResources.ActivityMusic, screen);

            var row = All(Top()).OfType<CalibrationResultView>().First();
            // The last tappable grid in the first row deletes it; the confirmation is accepted, so
            // Video disappears from the screen and from the database.
            Tap(All(row).OfType<Grid>().Last(g => g.GestureRecognizers.Count > 0));
            Assert.Contains("[alert] : " + AppResources.CalibrationResultConfirmation + " [" + AppResources.Ok + "/" + AppResources.cancelLoweCase + "]", DeviceState.Shown);
            Assert.DoesNotContain("  " + AppResources.ActivityVideo, StartedApp.Screen());
            Assert.Equal(new[] { "Internet", "MusicTmp" }, DbHelper.GetCalibrationTests().Select(t => t.Name).OrderBy(n => n));
            Dashboard();
            DbHelper.DeleteCalibrationTests();
        }
    
        // ---------- the rules and error paths the screens rest on ----------

        [Fact]
        public void TheChartHintOpensATooltipWithItsTextAndATapOnItClosesIt()
        {
            Dashboard();
            Drawer(MenuType.Charts);
            // Swipes at most seven times until a chart with a hint is shown.
            for (int i = 0; i < 7 && App.Locator.Charts.GetChartHint() == ""; i++)
            {
                StartedApp.Run(() => DeviceState.Swipe(900, 1000, 200, 1000));
                Settle(400);
            }
            Tap(All(Named<GridEx>("HintGridOuter")).OfType<View>().First(v => v.GestureRecognizers.Count > 0));
            Tooltip tooltip = null;
            // The assignment inside the lambda keeps the found tooltip for the later steps; it is
            // ready once fully opaque.
            WaitFor(() => (tooltip = All(Top()).OfType<Tooltip>().FirstOrDefault())?.Opacity == 1);

            // The Android control behind the tooltip; its second child holds the text.
            var bubble = ((TooltipRenderer)Platform.GetRenderer(tooltip)).Control;
            Assert.Equal(App.Locator.Charts.GetChartHint(), ((TextView)((Android.Views.ViewGroup)bubble).GetChildAt(1)).Text);
            StartedApp.Run(() => bubble.PerformClick());
            // A click on the bubble removes the tooltip from its parent.
            WaitFor(() => tooltip.Parent == null);
            Assert.Empty(All(Top()).OfType<Tooltip>());
            Dashboard();
        }

        [Fact]
        public void AClickOnADrawerRowOpensItsPage()
        {
            Dashboard();
            var list = (ListView)((ListNavExRenderer)Platform.GetRenderer(All(App.Locator.NavigationBar.View).OfType<ListNavEx>().Single())).Control;
            // Finds the visible row whose adapter item is Statistics; Single throws if there is
            // none or more than one.
            var position = Enumerable.Range(0, list.ChildCount).Single(i => ((NavAdapter)list.Adapter)[i].MenuType == MenuType.Statistics);
            var row = list.GetChildAt(position);
            Assert.Equal(((NavAdapter)list.Adapter)[position].Name, row.FindViewById<TextView>(Resource.Id.navigationMenuItemText).Text);

            // PerformItemClick goes through the native list's click path rather than setting
            // SelectedItem as Drawer does.
            StartedApp.Run(() => list.PerformItemClick(row, position, position));
            Settle();
            Assert.Equal(nameof(BatteryStatusXamarin.Pages.Statistics), Top().GetType().Name);
            Dashboard();
        }

        [Fact]
        public void RenderersTakeAListNotYetBoundAndAnElementThatLeaves()
        {
            StartedApp.Start();
            // A renderer created for a ListEx with no items starts with an empty adapter.
            var list = (ListExRenderer)Platform.CreateRendererWithContext(new ListEx(), Forms.Context);
            Assert.Equal(0, ((ListView)list.Control).Adapter.Count);
            // Element changes with neither an old nor a new element must return without throwing.
            new LeavingProgressBar().Leave();
            new LeavingTooltip().Leave();
        }

        /// <summary>
        /// Subclasses expose the protected OnElementChanged so the test can send a change in which
        /// the element leaves.
        /// </summary>
        class LeavingProgressBar : ProgressBarExRenderer { public void Leave() => OnElementChanged(new ElementChangedEventArgs<ProgressBarEx>(null, null)); }
        class LeavingTooltip : TooltipRenderer { public void Leave() => OnElementChanged(new ElementChangedEventArgs<View>(null, null)); }


        [Fact]
        public void DashboardColourFollowsTheThresholdsAndAChargerShowsTimeToFull()
        {
            Dashboard();
            DefaultSettings();
            SeedDischargeFrom76To64();
            // At the default thresholds, 71 is green, 70 and 36 are orange, and 35 is red,
            // matching the converter rules.
            foreach (var (level, colour) in new[] { (71, GlobalConstants.GreenColor), (70, GlobalConstants.OrangeColor), (36, GlobalConstants.OrangeColor), (35, GlobalConstants.RedColor) })
            {
                DeviceState.SetBattery(level: level);
                WaitFor(() => App.Locator.Main.Percent == level);
                Assert.Equal(colour, App.Locator.Main.BatteryFillColor);
            }

            var main = App.Locator.Main;
            // Once a charger is plugged in, the labels switch to time to full and charging rate.
            DeviceState.SetBattery(level: 72, plugged: 1, status: 2);
            WaitFor(() => main.StatsTimeLeftLabel == AppResources.StatsTimeToFullCharge);
            Assert.Equal(AppResources.StatsCurrentChargingRate, main.CurrentRateLabel);
            // At 100 % with status 5, the label takes its trickle form: the colon is trimmed, the
            // trickle text added in brackets and the colon put back.
            DeviceState.SetBattery(level: 100, status: 5);
            var trickle = AppResources.StatsTimeToFullCharge.TrimEnd(AppResources.Colon.ToCharArray()) + " (" + AppResources.TrickleCharging + ")" + AppResources.Colon;
            WaitFor(() => main.StatsTimeLeftLabel == trickle);
            Assert.Equal(trickle, main.StatsTimeLeftLabel);
            // Unplugged again so later tests start on battery.
            DeviceState.SetBattery(level: 64, plugged: 0, status: 3);
            WaitFor(() => main.StatsTimeLeftLabel == AppResources.StatsTimeLeft);
        }

        [Fact]
        public void ShortcutsThatNeedAPermissionAskForItAndChangeNothing()
        {
            Dashboard();
            var resolver = Android.App.Application.Context.ContentResolver;
            var main = App.Locator.Main;
            try
            {
                // Without write-settings permission, the timeout tile shows an alert, opens the
                // manage-write-settings screen and leaves the timeout unchanged.
                DeviceState.CanWriteSettings = false;
                var timeout = Settings.System.GetInt(resolver, Settings.System.ScreenOffTimeout);
                StartedApp.Run(() => main.ShortcutCmd.Execute(SettingShortcut.SleepTimeout));
                Settle();
                Assert.Equal("[alert] " + AppResources.Permission + ": " + AppResources.PermissionSettings + " [" + AppResources.Ok + "]", DeviceState.Shown.Last(l => l.StartsWith("[alert]")));
                Assert.Equal("android.settings.action.MANAGE_WRITE_SETTINGS", DeviceState.ShownIntents.Last().Action);
                Assert.Equal(timeout, Settings.System.GetInt(resolver, Settings.System.ScreenOffTimeout));

                // With the camera denied, the flashlight tile shows its own alert and the torch
                // stays off.
                PermissionsImplementation.Current.Statuses[Permission.Camera] = PermissionStatus.Denied;
                StartedApp.Run(() => main.ShortcutCmd.Execute(SettingShortcut.Flashlight));
                Settle();
                Assert.Equal("[alert] " + AppResources.Permission + ": " + AppResources.PermissionFlashlight + " [" + AppResources.Ok + "]", DeviceState.Shown.Last(l => l.StartsWith("[alert]")));
                Assert.False(DeviceState.TorchOn);
            }
            finally
            {
                // Runs even when an assertion fails, because the other tests depend on these
                // permissions.
                DeviceState.CanWriteSettings = true;
                PermissionsImplementation.Current.Statuses.Remove(Permission.Camera);
            }
        }

        [Fact]
        public void CalibrationChecksLevelChargerAndChoiceAndAChargerOrBackStopsTheTest()
        {
            Dashboard();
            DbHelper.DeleteCalibrationTests();
            DeviceState.SetBattery(level: 60, plugged: 0, status: 3);
            Drawer(MenuType.ActivitiesBatteryUsage);
            Click("CalibrateBtn");
            string LastAlert() => DeviceState.Shown.Last(l => l.StartsWith("[alert]"));
            void StartRefusedWith(string message)
            {
                Click("CalibrationStartBtn");
                Assert.Equal("[alert] : " + message + " [" + AppResources.Ok + "]", LastAlert());
                Assert.Equal(nameof(CalibrateActivities), Top().GetType().Name);
            }

            Tick(internet: true, video: true, music: true);
            // With all three ticked, a test may start between 50 and 99 %.
            Assert.Contains("  " + string.Format(AppResources.CalibrationBatteryLevel, 50, 99), StartedApp.Screen());
            DeviceState.SetBattery(level: 45);
            Settle();
            // 45 is below 50, so the start is refused and the page stays.
            StartRefusedWith(AppResources.CalibrationReqTooLow);
            Tick(internet: false, video: true, music: true);
            // Without internet, the lower bound becomes 40.
            Assert.Contains("  " + string.Format(AppResources.CalibrationBatteryLevel, 40, 99), StartedApp.Screen());
            DeviceState.SetBattery(level: 100);
            Settle();
            // 100 is above 99.
            StartRefusedWith(AppResources.CalibrationReqTooHigh);
            DeviceState.SetBattery(level: 60, plugged: 1, status: 2);
            Settle();
            // Plugged in at an allowed level, the start is refused with the unplug message.
            StartRefusedWith(AppResources.CalibrationReqUnplug);
            DeviceState.SetBattery(plugged: 0, status: 3);
            Tick(internet: false, video: false, music: false);
            // With nothing ticked, the start is refused.
            StartRefusedWith(AppResources.CalibrationSelectAtLeastOne);

            Tick(internet: false, video: false, music: true);
            Click("CalibrationStartBtn");
            Assert.Equal(nameof(CalibrationTests), Top().GetType().Name);
            try
            {
                // Answering no to the cancel prompt keeps the test page; finally restores the
                // default so later alerts are accepted.
                FormsApplicationActivity.AnswerAlert = a => false;
                Back();
                Assert.Equal(nameof(CalibrationTests), Top().GetType().Name);
            }
            finally
            {
                FormsApplicationActivity.AnswerAlert = null;
            }
            // This time the prompt is accepted, so the tests stop and the calibration page
            // returns.
            Back();
            Assert.Equal("[alert] : " + AppResources.CancelTests + " [" + AppResources.Ok + "/" + AppResources.cancelLoweCase + "]", LastAlert());
            Assert.Equal(nameof(CalibrateActivities), Top().GetType().Name);

            // Back on this page after the test page, its charger handler is attached once.
            var handlers = (Delegate)App.Battery.GetType().GetField("onChargerStatusChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // Exactly one delegate in the static onChargerStatusChanged event targets the activity
            // view model.
            Assert.Single(handlers.GetInvocationList(), d => d.Target == App.Locator.Activity);

            Click("CalibrationStartBtn");
            // Plugging in during a test aborts it with an alert and leaves only Tmp entries
            // stored.
            DeviceState.SetBattery(plugged: 1, status: 2);
            WaitFor(() => Top() is CalibrateActivities);
            Assert.Equal("[alert] : " + AppResources.TestAbort + " [" + AppResources.Ok + "]", LastAlert());
            Assert.DoesNotContain(DbHelper.GetCalibrationTests(), t => !t.Name.EndsWith("Tmp"));
            DeviceState.SetBattery(plugged: 0, status: 3);
            Dashboard();
        }

        [Fact]
        public void ActivitiesCountAsCalibratedOnlyWithAllThreeTests()
        {
            Dashboard();
            DbHelper.DeleteCalibrationTests();
            DbHelper.SetCalibrationTest("Video", 4, 1693);
            DbHelper.SetCalibrationTest("Music", 3, 1800);
            Drawer(MenuType.ActivitiesBatteryUsage);
            Click("CalibrateBtn");
            // With only Video and Music stored, the page reads not yet calibrated.
            WaitFor(() => App.Locator.Activity.CalibratedOrNotText == AppResources.CalibrationNotYetText);
            Assert.Contains("  " + AppResources.CalibrationNotYetText, StartedApp.Screen());

            Dashboard();
            DbHelper.SetCalibrationTest("Internet", 5, 1800);
            Drawer(MenuType.ActivitiesBatteryUsage);
            Click("CalibrateBtn");
            // Once Internet is added, the page reads already calibrated.
            WaitFor(() => App.Locator.Activity.CalibratedOrNotText == AppResources.CalibrationAlreadyText);
            Assert.Contains("  " + AppResources.CalibrationAlreadyText, StartedApp.Screen());
            Dashboard();
            DbHelper.DeleteCalibrationTests();
        }
    }
}
