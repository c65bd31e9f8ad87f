/*
 * Exercises the parts of the Forms app that run without a platform: converters, date-range
 * selection over the log, clamping in the settings view model, activity time estimates and
 * statistics. Each test instance opens a new SQLite file in the temp folder, initialises it and
 * loads the empty log, so rows and settings added by one test never reach another. Tests that
 * build view models first put a TestBattery into App's private static _battery field through
 * reflection. Dispose clears that field again so the next test does not inherit the battery.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BatteryStatusXamarin;
using BatteryStatusXamarin.Converters;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.ViewModel;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// The Forms app's own rules that run without a platform: a fresh database per test and, where
    /// a view model asks for the battery, a plain one in App's cache (cleared again afterwards).
    /// </summary>
    public class FormsAppTests : IDisposable
    {
        /// <summary>
        /// Reflection handle to App's private static battery field, so view models can be given a
        /// TestBattery without a platform.
        /// </summary>
        static readonly FieldInfo AppBattery = typeof(App).GetField("_battery", BindingFlags.NonPublic | BindingFlags.Static);

        public FormsAppTests()
        {
            // A new GUID in the file name gives each test its own database file, which starts with
            // no rows and no settings.
            DbHelper.Connection = new SQLiteConnection(Path.Combine(Path.GetTempPath(), "bs-forms-" + Guid.NewGuid().ToString("N") + ".db"));
            DbHelper.InitializeDb();
            // Wait blocks until the log is loaded from the new database, so the cache is ready
            // before a test adds entries.
            LogHelper.LoadWholeLog().Wait();
        }

        public void Dispose()
        {
            // The static field takes a null target; setting it to null drops the battery this test
            // installed.
            AppBattery.SetValue(null, null);
        }

        /// <summary>
        /// Every row is at 50 %; the charging flag picks AC and Charging, otherwise Battery and
        /// Discharging.
        /// </summary>
        static void AddLog(params (DateTime time, bool charging)[] rows)
        {
            LogHelper.AddEntries(rows.Select(r => new LogItem
            {
                Time = r.time,
                Percent = 50,
                PowerSource = r.charging ? (int)PowerSource.AC : (int)PowerSource.Battery,
                ChargingState = r.charging ? (int)ChargingState.Charging : (int)ChargingState.Discharging
            }).ToList());
        }

        /// <summary>
        /// Returns how many rows GetDateRange selects for each range index, in the order given.
        /// </summary>
        static int[] Counts(params int[] ranges)
        {
            return ranges.Select(r => MainChartHelper.GetDateRange(r).Count).ToArray();
        }

        [Fact]
        public void LogConvertersFormatChangesLevelsAndIcons()
        {
            // Changes are shown to one decimal, so -6.04 becomes -6 and 2.35 becomes 2.4; changes
            // of magnitude up to 0.05, as the next two lines show, print dashes.
            Assert.Equal("▼-6%/" + AppResources.HourFirstLetter, LogConverters.PercentChangeToString(-6.04));
            Assert.Equal("▲+" + 2.4 + "%/" + AppResources.HourFirstLetter, LogConverters.PercentChangeToString(2.35));
            Assert.Equal("----", LogConverters.PercentChangeToString(0.04));
            Assert.Equal("----", LogConverters.PercentChangeToString(-0.05));
            // Falling rates are red, rising rates green, and near-zero ones grey (200, 200, 200).
            Assert.Equal(GlobalConstants.RedColor, LogConverters.PercentChangeToColor(-6.04));
            Assert.Equal(GlobalConstants.GreenColor, LogConverters.PercentChangeToColor(2.35));
            Assert.Equal(Color.FromRgb(200, 200, 200), LogConverters.PercentChangeToColor(-0.04));

            // Level colours: above 70 is green, 36 to 70 is orange, and 35 or below is red.
            Assert.Equal(GlobalConstants.GreenColor, LogConverters.PercentToColor(71));
            Assert.Equal(GlobalConstants.OrangeColor, LogConverters.PercentToColor(70));
            Assert.Equal(GlobalConstants.OrangeColor, LogConverters.PercentToColor(36));
            Assert.Equal(GlobalConstants.RedColor, LogConverters.PercentToColor(35));

            // Image names are the lower-cased setting name after ic_, with _on added only when the
            // value is true.
            Assert.Equal("ic_wifi_on", LogConverters.BoolToImageName(true, "Wifi"));
            Assert.Equal("ic_bluetooth", LogConverters.BoolToImageName(false, "Bluetooth"));
            // While charging, the charging text replaces the duration; otherwise 2.5 hours is
            // written with a minutes unit.
            Assert.Equal(AppResources.ChargingText, LogConverters.TicksToTimeSpan(TimeSpan.FromHours(2.5).Ticks, true));
            Assert.Contains(AppResources.Minute3, LogConverters.TicksToTimeSpan(TimeSpan.FromHours(2.5).Ticks, false));

            var culture = CultureInfo.InvariantCulture;
            // Hours are not carried into days: 26 h 5 min stays 26 h 5 m.
            Assert.Equal("26" + AppResources.HourFirstLetter + " 5" + AppResources.MinuteFirstLetter,
                new TimeSpanToTimeConverter().Convert(new TimeSpan(26, 5, 0), typeof(string), null, culture));
            // The page title converter turns 20.0 into 14.0.
            Assert.Equal(14.0, (double)new PageTitleConverter().Convert(20.0, typeof(double), null, culture), 6);
        }

        [Fact]
        public async Task DateRangesPickCalendarDaysRollingHoursAndTheLastDischarge()
        {
            // Entries at noon 20 and 10 days ago, at noon yesterday (charging), at noon today and
            // at 13:00 today.
            var today = DateTime.Today;
            AddLog((today.AddDays(-20).AddHours(12), false), (today.AddDays(-10).AddHours(12), false),
                (today.AddDays(-1).AddHours(12), true), (today.AddHours(12), false), (today.AddHours(13), false));
            // today, yesterday, last 7, 14 and 30 calendar days
            Assert.Equal(new[] { 2, 1, 3, 4, 5 }, Counts(0, 1, 5, 6, 7));
            // since the last charge: the two entries after yesterday's charging one
            Assert.Equal(new[] { 2 }, Counts(4));

            // Both the table and the in-memory log are emptied; LoadWholeLog rereads the table,
            // which is now empty.
            DbHelper.Connection.DeleteAll<LogItem>();
            await LogHelper.LoadWholeLog();
            var now = DateTime.Now;
            // Rows 47, 25, 23 and 1 hours ago: the last 24 hours hold the two newest, the last 48
            // hours hold all four.
            AddLog((now.AddHours(-47), false), (now.AddHours(-25), false), (now.AddHours(-23), false), (now.AddHours(-1), true));
            // last 24 and 48 hours; nothing since the last charge when the newest entry is charging
            Assert.Equal(new[] { 2, 4, 0 }, Counts(2, 3, 4));

            DbHelper.Connection.DeleteAll<LogItem>();
            await LogHelper.LoadWholeLog();
            // Anchored at noon on the first of the month, so one row falls this month, two (the
            // 1st and 2nd) fall last month, and the row from two months back is in neither range.
            var month = new DateTime(today.Year, today.Month, 1).AddHours(12);
            AddLog((month.AddMonths(-2), false), (month.AddMonths(-1), false), (month.AddMonths(-1).AddDays(1), false), (month, false));
            // this month, previous month (December of last year in January)
            Assert.Equal(new[] { 1, 2 }, Counts(8, 9));
        }

        [Fact]
        public void ThresholdsKeepHighAboveMediumAndIgnoreOutOfRange()
        {
            // The view model reads the battery from App's cache; its defaults are High 70 and
            // Medium 35.
            AppBattery.SetValue(null, new TestBattery { Level = 50 });
            var vm = new SettingsGeneralViewModel();
            Assert.Equal((70, 35), (vm.BatteryLevelThresholdHigh, vm.BatteryLevelThresholdMedium));

            // Setting High to 30 pulls Medium down to 29; setting Medium to 80 pushes High up to
            // 81, and both adjusted values are written to the settings table.
            vm.BatteryLevelThresholdHigh = 30;
            Assert.Equal((30, 29), (vm.BatteryLevelThresholdHigh, vm.BatteryLevelThresholdMedium));
            vm.BatteryLevelThresholdMedium = 80;
            Assert.Equal((81, 80), (vm.BatteryLevelThresholdHigh, vm.BatteryLevelThresholdMedium));
            Assert.Equal(81, DbHelper.GetSetting("BatteryLevelThresholdHigh", 0));
            Assert.Equal(80, DbHelper.GetSetting("BatteryLevelThresholdMedium", 0));

            // 100, 2, 99 and 1 are all out of range and are ignored, so 81 and 80 remain.
            vm.BatteryLevelThresholdHigh = 100;
            vm.BatteryLevelThresholdHigh = 2;
            vm.BatteryLevelThresholdMedium = 99;
            vm.BatteryLevelThresholdMedium = 1;
            Assert.Equal((81, 80), (vm.BatteryLevelThresholdHigh, vm.BatteryLevelThresholdMedium));
        }

        [Fact]
        public void DataPeriodIsTruncatedClampedAndStored()
        {
            AppBattery.SetValue(null, new TestBattery { Level = 50 });
            var vm = new SettingsGeneralViewModel();
            // The period starts at 2.
            Assert.Equal(2, vm.GatherDataPeriodValue);

            // Fractions are truncated (2.7 becomes 2), values below 1 become 1, values above 100
            // become 100, and the stored setting is the integer that was kept.
            foreach (var (input, kept) in new[] { (2.7, 2.0), (0.0, 1.0), (150.0, 100.0), (5.0, 5.0) })
            {
                vm.GatherDataPeriodValue = input;
                Assert.Equal(kept, vm.GatherDataPeriodValue);
                Assert.Equal((int)kept, DbHelper.GetSetting("GatherDataPeriodValue", 0));
            }
        }

        [Fact]
        public void ActivityTimeLeftScalesTheMeasuredUsage()
        {
            // Traced: (60 - 10) × 1800 / 12 = 7500 s, which is 2 h 5 min; with 10 as both the
            // first and last arguments nothing is left and the result is zero.
            Assert.Equal(new TimeSpan(2, 5, 0), ActivityHelper.GetActivityTimeLeftInternal(60, 12, 1800, 10));
            Assert.Equal(TimeSpan.FromHours(30), ActivityHelper.GetActivityTimeLeftInternal(60, 0.5, 1800, 0));
            Assert.Equal(TimeSpan.Zero, ActivityHelper.GetActivityTimeLeftInternal(10, 12, 1800, 10));

            var video = new CalibrationTestItemSmall { Value = 12, Duration = 1800 };
            var internet = new CalibrationTestItemSmall { Value = 5, Duration = 1800 };
            // Reading and 3D games are both derived from the stored tests; at level 60 with 10 as
            // the last argument they give 50 × 1800 / 10 and 50 × 1800 / 20 seconds.
            Assert.Equal(TimeSpan.FromSeconds(50 * 1800 / 10.0), ActivityHelper.GetActivityTimeLeft(ActivityType.Reading, video, null, internet, 60, 10));
            Assert.Equal(TimeSpan.FromSeconds(50 * 1800 / 20.0), ActivityHelper.GetActivityTimeLeft(ActivityType.Games3d, video, null, internet, 60, 10));
        }

        [Fact]
        public void StatisticsShowTheLogRatesAndNotAvailableWithoutThem()
        {
            // With an empty log, every statistic after the first shows the not-available text.
            AppBattery.SetValue(null, new TestBattery { Level = 64, PowerSource = PowerSource.Battery });
            var vm = new StatsViewModel();
            vm.LoadStats();
            Assert.All(vm.Stats.Skip(1), s => Assert.Equal(AppResources.NotAvailableShort, s.Value));

            // AC and full three hours ago, then 76 % falling 1 % every 10 minutes to 64 % now
            var now = DateTime.Now;
            LogHelper.AddEntries(Enumerable.Range(0, 13).Select(i => new LogItem { Time = now.AddMinutes(-120 + 10 * i), Percent = 76 - i })
                .Prepend(new LogItem { Time = now.AddMinutes(-180), Percent = 100, PowerSource = 1, ChargingState = 2 }).ToList());
            // 12 % lost in 120 minutes is 6 % per hour for both the current and the average
            // discharge; there are no charging rows, so both charging rates stay unavailable.
            vm.LoadStats();
            var perHour = "% " + AppResources.StatsChargingRatePerHour;
            Assert.Equal(new[] { AppResources.StatsTimeSinceLastCharge, AppResources.StatsCurrentDischargingRate, AppResources.StatsAverageDischargingRate,
                AppResources.StatsCurrentChargingRate, AppResources.StatsAverageChargingRate }, vm.Stats.Select(s => s.Key));
            Assert.Equal(new[] { "6" + perHour, "6" + perHour, AppResources.NotAvailableShort, AppResources.NotAvailableShort },
                vm.Stats.Skip(1).Select(s => s.Value));
        }
    }
}
