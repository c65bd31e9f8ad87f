/*
 * Tests for the shared helpers. Each test builds a new SQLite database in the temp folder and
 * points the static DbHelper.Connection at it. WriteLog then loads LogHelper's log and adds
 * entries timed in minutes before one fixed "now". StatsHelper and ParseTime results are checked
 * against values worked out from those entries and against AppResources strings. Because the
 * connection and the loaded log are static and shared, parallel test runs are turned off for the
 * assembly, so one test cannot swap the database under another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Services;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryStatus.Tests
{
    /// <summary>A battery the tests of the shared parts set by hand.</summary>
    class TestBattery : IBattery
    {
        public int Level { get; set; }
        public bool Charging { get; set; }
        public ChargingState ChargingState { get; set; }
        public PowerSource PowerSource { get; set; }
        public string Technology { get; set; }
        public BatteryHealth Health { get; set; }
        /// <summary>
        /// Returns Level, so code that reads the percent this way sees the same value the test set.
        /// </summary>
        public int GetBatteryPercentFromHack() => Level;
        public event EventHandler<EventArgs<int>> OnLevelChange;
        public event EventHandler<EventArgs<Tuple<PowerSource, ChargingState>>> OnChargerStatusChanged;
    }

    public class SharedTests
    {
        /// <summary>
        /// Expected texts join a number and its unit with a non-breaking space; ParseHours(0) is
        /// the one case checked with a plain space.
        /// </summary>
        const string Nbsp = "\u00A0";

        /// <summary>
        /// The Guid in "N" format gives each call its own file, so no test sees rows left by
        /// another. InitializeDb runs after the assignment because it works on DbHelper.Connection,
        /// as the table checks on that connection show.
        /// </summary>
        static void NewDb()
        {
            var path = Path.Combine(Path.GetTempPath(), "bs-shared-" + Guid.NewGuid().ToString("N") + ".db");
            DbHelper.Connection = new SQLiteConnection(path);
            DbHelper.InitializeDb();
        }

        /// <summary>
        /// The log is loaded from the new, empty database before the rows are added. Called with no
        /// rows, it leaves both the table and the log empty.
        /// </summary>
        static void WriteLog(params (int minutesAgo, int percent, PowerSource source, ChargingState state)[] rows)
        {
            NewDb();
            LogHelper.LoadWholeLog().Wait();
            // A single "now" keeps the gaps between rows exact, so the worked rates come out with
            // no rounding drift.
            var now = DateTime.Now;
            LogHelper.AddEntries(rows.Select(r => new LogItem
            {
                Time = now.AddMinutes(-r.minutesAgo),
                Percent = r.percent,
                PowerSource = (int)r.source,
                ChargingState = (int)r.state
            }).ToList());
        }

        // AC and full three hours ago, then on battery: 76 % two hours ago, falling 1 % every 10 minutes to 64 % now.
        static void WriteDischargeLog()
        {
            // The loop adds 13 rows, from 76 % at 120 minutes ago down to 64 % at 0 minutes ago.
            // That is 12 % over two hours, which is 6 % an hour.
            var rows = new List<(int, int, PowerSource, ChargingState)> { (180, 100, PowerSource.AC, ChargingState.Full) };
            for (int i = 0; i <= 12; i++)
                rows.Add((120 - 10 * i, 76 - i, PowerSource.Battery, ChargingState.Discharging));
            WriteLog(rows.ToArray());
        }

        [Fact]
        public void InitializeDbMakesTablesSettingsAndModesOnce()
        {
            NewDb();
            var db = DbHelper.Connection;
            Assert.True(DbHelper.TableExists<LogItem>(db));
            Assert.True(DbHelper.TableExists<ScheduledCustomMode>(db));
            Assert.True(DbHelper.TableExists<CalibrationTestItem>(db));
            // A fresh database holds 18 setting rows and three custom modes.
            Assert.Equal(18, db.Table<SettingItem>().Count());
            Assert.Equal(25, DbHelper.GetSetting("LowBatteryThreshold", 0));
            Assert.Equal(new[] { 1, 2, 3 }, DbHelper.GetAllCustomModes().Select(m => m.Id));
            Assert.Equal(1, DbHelper.GetCustomMode(2).SoundMode);
            Assert.Equal(2, DbHelper.GetCustomMode(3).SoundMode);

            // A second call adds neither settings nor modes.
            DbHelper.InitializeDb();
            Assert.Equal(18, db.Table<SettingItem>().Count());
            Assert.Equal(3, DbHelper.GetAllCustomModes().Count);
        }

        [Fact]
        public void SettingsKeepTheFirstValueAndOneRowPerName()
        {
            NewDb();
            Assert.Equal(42, DbHelper.GetSetting("Unknown", 42));
            Assert.Equal(42, DbHelper.GetSetting("Unknown", 7));
            DbHelper.SetSetting("X", 5);
            // An int stored under "X" reads back as false when asked as a bool and as null when
            // asked as a string, not as the defaults passed in.
            Assert.False(DbHelper.GetSetting("X", true));
            Assert.Null(DbHelper.GetSetting("X", "d"));
        }

        [Fact]
        public void DischargingRatesAndTimeLeft()
        {
            WriteDischargeLog();
            var battery = new TestBattery { Level = 64, PowerSource = PowerSource.Battery, ChargingState = ChargingState.Discharging };

            Assert.Equal(6, StatsHelper.GetCurrentDischargingRate(battery), 3);
            Assert.Equal(6, StatsHelper.AverageDischargingRate(), 3);
            // Running down to 0 % takes 64 / 6 = 10.67 hours, which is 10 hours 40 minutes.
            Assert.Equal(TimeSpan.FromMinutes(10 * 60 + 40), StatsHelper.RemainingTime(battery, 0));
            // Running down to 20 % takes (64 − 20) / 6 = 7.33 hours, which is 7 hours 20 minutes.
            Assert.Equal(TimeSpan.FromMinutes(7 * 60 + 20), StatsHelper.RemainingTime(battery, 20));
            Assert.Equal("10" + Nbsp + AppResources.Hour3 + AppResources.Comma + "40" + Nbsp + AppResources.Minute3,
                StatsHelper.RemainingTimeString(battery, false, 0, 0));
            Assert.Equal("10" + Nbsp + AppResources.Hour3 + AppResources.Comma + "40" + Nbsp + AppResources.Minute3,
                StatsHelper.RemainingTimeString(battery, true, 0, 0));
            // Two hours matches the first battery entry, 120 minutes ago, not the AC entry 180
            // minutes ago.
            Assert.Equal("2" + Nbsp + AppResources.Hour2, StatsHelper.GetTimeSinceLastCharge(battery));

            battery.Level = 10;
            // At 10 %, which is under the 20 passed as the last argument, the text is "0".
            Assert.Equal("0", StatsHelper.RemainingTimeString(battery, false, 0, 20));
        }

        [Fact]
        public void NoLogMeansNotAvailable()
        {
            WriteLog();
            var battery = new TestBattery { Level = 64, PowerSource = PowerSource.Battery };
            Assert.Equal(AppResources.NotAvailableShort, StatsHelper.RemainingTimeString(battery, false, 0, 0));
            Assert.Equal(AppResources.NotAvailableShort, StatsHelper.GetTimeSinceLastCharge(battery));
        }

        [Fact]
        public void DeletingAllDataBeforeTheLogIsLoadedEmptiesIt()
        {
            WriteLog((10, 80, PowerSource.Battery, ChargingState.Discharging));
            // The private static _wholeLog is cleared by reflection to recreate the state before
            // LoadWholeLog has run. DeleteAllData must still empty both the table and WholeLog.
            typeof(LogHelper).GetField("_wholeLog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LogHelper.DeleteAllData();
            Assert.Empty(DbHelper.Connection.Table<LogItem>());
            Assert.Empty(LogHelper.WholeLog);
        }

        [Fact]
        public void ChargingRateTrickleAndTimeToFull()
        {
            // An earlier AC charge with a 40-minute trickle at 100 %, then a session from 52 % to 72 % in the last hour.
            var rows = new List<(int, int, PowerSource, ChargingState)>
            {
                (600, 100, PowerSource.AC, ChargingState.Charging),
                (560, 100, PowerSource.AC, ChargingState.Full),
                (500, 90, PowerSource.Battery, ChargingState.Discharging),
                (61, 52, PowerSource.Battery, ChargingState.Discharging)
            };
            // The session rows run 60, 45, 30, 15 and 0 minutes ago at 52, 57, 62, 67 and 72 %.
            // That is 20 % over an hour.
            for (int i = 0; i <= 4; i++)
                rows.Add((60 - 15 * i, 52 + 5 * i, PowerSource.AC, ChargingState.Charging));
            WriteLog(rows.ToArray());
            var battery = new TestBattery { Level = 72, PowerSource = PowerSource.AC, ChargingState = ChargingState.Charging };

            Assert.Equal(20, StatsHelper.GetCurrentChargingRate(battery), 2);
            // The earlier AC charge stayed at 100 % from 600 to 560 minutes ago. That trickle
            // lasted 40 minutes, or 2/3 of an hour.
            Assert.Equal(2.0 / 3, StatsHelper.GetTrickleChargingTime((int)PowerSource.AC), 3);
            // There is no USB charge in the log, so the result is -100.
            Assert.Equal(-100, StatsHelper.GetTrickleChargingTime((int)PowerSource.USB));
            // Reaching 100 % takes (100 − 72) / 20 = 1.4 hours, which is 84 minutes. Adding the
            // 40-minute trickle gives 124 minutes, or 2 hours 4 minutes.
            Assert.Equal("2" + Nbsp + AppResources.Hour2 + AppResources.Comma + "4" + Nbsp + AppResources.Minute2,
                StatsHelper.TimeToFullCharge(false, battery));
            // With 80 as the target, the charge takes (80 − 72) / 20 = 0.4 hours, which is 24
            // minutes. Adding the 40-minute trickle gives 1 hour 4 minutes.
            Assert.Equal("1" + Nbsp + AppResources.Hour1 + AppResources.Comma + "4" + Nbsp + AppResources.Minute2,
                StatsHelper.TimeToFullCharge(false, battery, 0, 80));

            battery.Level = 100;
            battery.ChargingState = ChargingState.Full;
            Assert.Equal(AppResources.StatsTimeToFullChargeFull, StatsHelper.TimeToFullCharge(false, battery));
            battery.Level = 72;
            // A target of 70, below the current 72 %, gives UnplugNow without its last character.
            Assert.Equal(AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1), StatsHelper.TimeToFullCharge(false, battery, 0, 70));

            // Trickling at 100 % for 10 minutes now, after an earlier 40-minute trickle: 30 minutes are left.
            WriteLog((600, 100, PowerSource.AC, ChargingState.Charging), (560, 100, PowerSource.AC, ChargingState.Full), (10, 100, PowerSource.AC, ChargingState.Charging));
            // WriteLog starts a new database. The current trickle began 10 minutes ago, so 40 − 10
            // = 30 minutes, or 0.5 hours, are left.
            Assert.Equal(0.5, StatsHelper.GetTrickleChargingTime((int)PowerSource.AC), 2);
        }

        [Fact]
        public void ParseTimeTexts()
        {
            string text;
            ParseTime.ParseTimeToText(out text, new TimeSpan(1, 2, 5, 0));
            Assert.Equal("1" + Nbsp + AppResources.Day1 + AppResources.Comma + "2" + Nbsp + AppResources.Hour2 + AppResources.Comma + "5" + Nbsp + AppResources.Minute3, text);
            ParseTime.ParseTimeToText(out text, TimeSpan.FromSeconds(30));
            Assert.Equal("", text);
            ParseTime.ParseTimeToText(out text, TimeSpan.FromSeconds(30), true);
            Assert.Equal("0" + Nbsp + AppResources.Minute3, text);

            // 1.5 hours splits into 1 hour and 30 minutes.
            ParseTime.ParseHours(1.5, out text);
            Assert.Equal("1" + Nbsp + AppResources.Hour1 + AppResources.Comma + "30" + Nbsp + AppResources.Minute3, text);
            ParseTime.ParseHours(0, out text);
            Assert.Equal("0 " + AppResources.Minute3, text);

            // The resource form depends on the count: 1 gives Minute1, 22 gives Minute2, 12 gives
            // Minute3, and 3 days gives Day2.
            Assert.Equal(AppResources.Minute1, ParseTime.GetResourcesForTime(1, ParseTime.TimeType.Minute));
            Assert.Equal(AppResources.Minute2, ParseTime.GetResourcesForTime(22, ParseTime.TimeType.Minute));
            Assert.Equal(AppResources.Minute3, ParseTime.GetResourcesForTime(12, ParseTime.TimeType.Minute));
            Assert.Equal(AppResources.Day2, ParseTime.GetResourcesForTime(3, ParseTime.TimeType.Day));
        }
    }
}
