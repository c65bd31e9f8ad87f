/*
 * Stores app settings, custom modes, scheduled custom modes and calibration tests in SQLite
 * through one static connection. InitializeDb creates each missing table and seeds settings and
 * default modes only when their table is new, so it must run after Connection is assigned. Most
 * operations come in two forms: one locks the shared Connection for the call, and the other takes
 * a connection (often as an extension method) and does no locking, leaving access control to the
 * caller. Typed GetSetting overloads read one value column by name and insert the default when no
 * row exists, and SetSetting overloads write a row through InsertOrReplace.
 */
using Shared.Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Resources;
using Shared.Enums;

namespace Shared.Helpers
{
	public static class DbHelper
	{
		/// <summary>
		/// This is the shared connection used and locked by every overload without a connection
		/// parameter. It must be assigned before any of them runs, because lock on a null reference
		/// throws ArgumentNullException.
		/// </summary>
		public static SQLiteConnection Connection { get; set; }

        public static Func<bool> FileExists { get; set; }

		public static void InitializeDb()
		{
            // The lock stops another caller from seeing a table as missing at the same moment, and
            // the transaction makes each table creation commit together with its seed rows.
            lock (Connection)
            {
                Connection.RunInTransaction(() =>
                {
                    if (!TableExists<LogItem>(Connection))
                    {
                        Connection.CreateTable<LogItem>();
                    }

                    if (!TableExists<SettingItem>(Connection))
                    {
                        Connection.CreateTable<SettingItem>();
                        // Defaults are seeded only when the table is created here, so an existing
                        // database keeps its stored settings and does not receive entries later
                        // added to GetInitialSettings.
                        Connection.InsertAll(GetInitialSettings(), runInTransaction: true);
                    }

                    if (!TableExists<CalibrationTestItem>(Connection))
                    {
                        Connection.CreateTable<CalibrationTestItem>();
                    }

                    if (!TableExists<CustomMode>(Connection))
                    {
                        Connection.CreateTable<CustomMode>();
                        // The default modes follow the same rule: they are inserted once, when the
                        // CustomMode table is first created.
                        Connection.InsertAll(GetDefaultModes(), runInTransaction: true);
                    }

                    if (!TableExists<ScheduledCustomMode>(Connection))
                    {
                        Connection.CreateTable<ScheduledCustomMode>();
                    }
                });
            }
		}
        
		/// <summary>
		/// Builds the first-run setting rows, each carrying a single typed value. The Chart1 dates
		/// and InstallationDate come from the current UTC time at seeding, and the night-mode
		/// bounds are fixed UTC times of 22:00 and 07:00 on a fixed date.
		/// </summary>
		private static List<SettingItem> GetInitialSettings()
		{
			return new List<SettingItem>
				{
                    new SettingItem{Name = "GatherDataPeriodType", IntValue = 1},
                    new SettingItem{Name = "GatherDataPeriodValue", IntValue = 2},
					new SettingItem{Name = "LowBatteryThreshold", IntValue = 25},
                    new SettingItem{Name = "DateRangeSelectedIndex1", IntValue = 0},
                    new SettingItem{Name = "TemperatureScaleSelectedIndex", IntValue = 0},
					new SettingItem{Name = "BatteryDischargingFastSensitivitySelectedIndex", IntValue = 1},
					new SettingItem{Name = "NotifyWhenBatteryFull", BoolValue = true},
					new SettingItem{Name = "NotifyWhenBatteryFullTillUnplugged", BoolValue = false},
                    new SettingItem{Name = "NotifyWhenBatteryLow", BoolValue = true},
                    new SettingItem{Name = "NotifyWhenBatteryLowUntilPluggedIn", BoolValue = false},
					new SettingItem{Name = "NotifyWhenBatteryDischargingFast", BoolValue = true},
					new SettingItem{Name = "DisableNotificationsAtNight", BoolValue = false},
                    new SettingItem{Name = "Chart1CustomStartDate", DateValue = DateTime.UtcNow.AddMonths(-1)},
                    new SettingItem{Name = "Chart1CustomEndDate", DateValue = DateTime.UtcNow},
                    new SettingItem{Name = "NotificationsNightModeStart", DateValue = new DateTime(2013,1,1,22,0,0,DateTimeKind.Utc)},
					new SettingItem{Name = "NotificationsNightModeEnd", DateValue = new DateTime(2013,1,1,7,0,0,DateTimeKind.Utc)},
                    new SettingItem{Name="AppFirstRunV1",BoolValue=true},
                    new SettingItem{Name = "InstallationDate", DateValue=DateTime.UtcNow}
				};
		}

        /// <summary>
        /// Returns three modes with explicit Ids 1 to 3, of which only the first is enabled. Names
        /// come from AppResources, and SoundMode holds the int value of a SoundModeEnum member.
        /// </summary>
        private static List<CustomMode> GetDefaultModes()
        {
            return new List<CustomMode>
                {
                    new CustomMode
                        {
                            Id = 1,
                            Name = AppResources.CustomModeCustom,
                            IsEnabled = true
                        },
                    new CustomMode
                        {
                            Id = 2,
                            Name = AppResources.CustomModeQuiet,
                            IsEnabled = false,
                            WiFi = true,
                            AutoRotate = true,
                            AutoSync = true,
                            Bluetooth = false,
                            Brightness = 0,
                            IsBrightnessAuto = true,
                            SleepTimeout = 1,
                            SoundMode = (int)SoundModeEnum.VibratesOnly
                        },
                    new CustomMode
                        {
                            Id = 3,
                            Name = AppResources.CustomModeNight,
                            IsEnabled = false,
                            WiFi = true,
                            AutoRotate = true,
                            AutoSync = false,
                            Bluetooth = false,
                            Brightness = 0,
                            IsBrightnessAuto = false,
                            SleepTimeout = 0,
                            SoundMode = (int)SoundModeEnum.On
                        }
                };
        }

		/// <summary>
		/// Queries sqlite_master for a table whose name equals T's class name, so it finds a table
		/// only if the table carries that name. ExecuteScalar yields null when no row matches, and
		/// that is the not-found result.
		/// </summary>
		public static bool TableExists<T>(SQLiteConnection connection)
		{
			const string cmdText = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
			var cmd = connection.CreateCommand(cmdText, typeof(T).Name);
			return cmd.ExecuteScalar<string>() != null;
		}

        public static void InsertCustomMode(CustomMode mode)
        {
            lock (Connection)
            {
                Connection.Insert(mode);
            }
        }

        public static void UpdateCustomMode(CustomMode mode)
        {
            lock (Connection)
            {
                Connection.Update(mode);
            }
        }

        /// <summary>
        /// This overload does no locking and is meant for callers that manage conn themselves. The
        /// same holds for the other overloads taking a connection.
        /// </summary>
        public static void UpdateCustomMode(SQLiteConnection conn, CustomMode mode)
        {
            conn.Update(mode);
        }

        public static List<CustomMode> GetAllCustomModes()
        {
            lock (Connection)
            {
                return Connection.Query<CustomMode>("select * from CustomMode");
            }
        }

        public static List<CustomMode> GetAllCustomModes(SQLiteConnection conn)
        {
            return conn.Query<CustomMode>("select * from CustomMode");
        }

        public static CustomMode GetCustomMode(int id)
        {
            lock (Connection)
            {
                // Get looks up by primary key and throws when no row has that id, whereas the list
                // queries return an empty list instead.
                return Connection.Get<CustomMode>(id);
            }
        }

        public static CustomMode GetCustomMode(SQLiteConnection conn, int id)
        {
            return conn.Get<CustomMode>(id);
        }

        public static void DeleteCustomMode(int id)
        {
            lock (Connection)
            {
                Connection.Delete<CustomMode>(id);
            }
        }

        public static List<ScheduledCustomMode> GetAllScheduledCustomModes()
        {
            lock (Connection)
            {
                return Connection.Query<ScheduledCustomMode>("select * from ScheduledCustomMode");
            }
        }

        public static List<ScheduledCustomMode> GetAllScheduledCustomModes(SQLiteConnection conn)
        {
            return conn.Query<ScheduledCustomMode>("select * from ScheduledCustomMode");
        }

        public static void InsertScheduledCustomMode(ScheduledCustomMode mode)
        {
            lock (Connection)
            {
                Connection.Insert(mode);
            }
        }

        public static void DeleteScheduledCustomMode(int id)
        {
            lock (Connection)
            {
                Connection.Delete<ScheduledCustomMode>(id);
            }
        }

        /// <summary>
        /// Reads DateValue for name. When no row exists, it stores the default converted to UTC and
        /// returns defaultValue as passed, without the localTime conversion. Example: a missing
        /// setting with a local default of 08:00 stores its UTC equivalent and returns 08:00, and
        /// the next call with localTime true converts the stored value back to 08:00 local.
        /// </summary>
        public static DateTime GetSetting(string name, DateTime defaultValue, bool localTime=true)
        {
            DateTime value;
            
            lock (Connection)
            {
                var items = Connection.Query<SettingItem>("select DateValue from SettingItem where Name = ?", name);
                if (!items.Any())
                {
                    Connection.RunInTransaction(() => { Connection.Insert(new SettingItem { Name = name, DateValue = defaultValue.ToUniversalTime() }); });
                    value = defaultValue;
                    return value;
                }

                // DateValue is nullable, so a row that exists with no date makes .Value throw
                // InvalidOperationException.
                value = localTime ? items.First().DateValue.Value.ToLocalTime() : items.First().DateValue.Value;
            }

            return value;
        }

        /// <summary>
        /// Performs the same lookup as the locked DateTime overload, but on db and without locking.
        /// The default is stored in UTC and returned unchanged.
        /// </summary>
        public static DateTime GetSetting(this SQLiteConnection db, string name, DateTime defaultValue, bool localTime = true)
        {
            DateTime value;

            var items = db.Query<SettingItem>("select DateValue from SettingItem where Name = ?", name);
            if (!items.Any())
            {

                db.RunInTransaction(() => { db.Insert(new SettingItem { Name = name, DateValue = defaultValue.ToUniversalTime() }); });
                value = defaultValue;
            }
            else
            {
                value = localTime ? items.First().DateValue.Value.ToLocalTime() : items.First().DateValue.Value;
            }

            return value;
        }

        /// <summary>
        /// Bool lookup on a caller-supplied connection. A missing row is created with defaultValue,
        /// so the first read makes the default persistent.
        /// </summary>
        public static bool GetSetting(this SQLiteConnection db, string name, bool defaultValue)
        {
            bool value;
            var items = db.Query<SettingItem>("select BoolValue from SettingItem where Name = ?", name);
            if (!items.Any())
            {
                db.RunInTransaction(() => { db.Insert(new SettingItem { Name = name, BoolValue = defaultValue }); });
                value = defaultValue;
            }
            else
            {
                value = items.First().BoolValue;
            }

            return value;
        }

		/// <summary>
		/// The missing-row path returns from inside the lock, and the lock is still released on
		/// exit.
		/// </summary>
		public static bool GetSetting(string name, bool defaultValue)
		{
			bool value;
			lock (Connection)
			{
                var items = Connection.Query<SettingItem>("select BoolValue from SettingItem where Name = ?", name);

			    if (!items.Any())
			    {
			        Connection.RunInTransaction(() => { Connection.Insert(new SettingItem {Name = name, BoolValue = defaultValue}); });
			        value = defaultValue;
			        return value;
			    }

			    value = items.First().BoolValue;
			}

			return value;
		}

		/// <summary>
		/// A missing row is stored with defaultValue as given, so a null default inserts a row
		/// whose StringValue is null, and later reads return null.
		/// </summary>
		public static string GetSetting(string name, string defaultValue)
		{
			string value;
			lock (Connection)
			{
				var items = Connection.Query<SettingItem>("select StringValue from SettingItem where Name = ?", name);

				if (!items.Any())
				{
					Connection.RunInTransaction(() => { Connection.Insert(new SettingItem { Name = name, StringValue = defaultValue }); });
					value = defaultValue;
					return value;
				}

				value = items.First().StringValue;
			}

			return value;
		}

        /// <summary>
        /// Unlocked string lookup. Apart from the lock, it follows the same insert-default-on-miss
        /// path as the locked overload.
        /// </summary>
        public static string GetSetting(this SQLiteConnection db, string name, string defaultValue)
        {
            string value;

            var items = db.Query<SettingItem>("select StringValue from SettingItem where Name = ?", name);

            if (!items.Any())
            {
                db.RunInTransaction(() => { db.Insert(new SettingItem { Name = name, StringValue = defaultValue }); });
                value = defaultValue;
            }
            else
            {
                value = items.First().StringValue;
            }

            return value;
        }

		/// <summary>
		/// Example: on a database seeded by InitializeDb, GetSetting("LowBatteryThreshold", 20)
		/// returns the stored 25, not 20. The default matters only when no row exists.
		/// </summary>
		public static int GetSetting(string name, int defaultValue)
		{
			int value;
			lock (Connection)
			{
				var items = Connection.Query<SettingItem>("select IntValue from SettingItem where Name = ?", name);

				if (!items.Any())
				{
					Connection.RunInTransaction(() => { Connection.Insert(new SettingItem { Name = name, IntValue = defaultValue }); });
					value = defaultValue;
					return value;
				}

			    value = items.First().IntValue;
			}

		    return value;
		}

        /// <summary>
        /// Unlocked int lookup. A missing name is inserted with defaultValue and that value is
        /// returned.
        /// </summary>
        public static int GetSetting(this SQLiteConnection db, string name, int defaultValue)
        {
            int value;
            var items = db.Query<SettingItem>("select IntValue from SettingItem where Name = ?", name);
            if (!items.Any())
            {
                db.RunInTransaction(() => { db.Insert(new SettingItem { Name = name, IntValue = defaultValue }); });
                value = defaultValue;
            }
            else
            {
                value = items.First().IntValue;
            }

            return value;
        }

		/// <summary>
		/// Reads DoubleValue and, like the other overloads, persists the default on the first read
		/// of a missing name.
		/// </summary>
		public static double GetSetting(string name, double defaultValue)
		{
			double value;
			lock (Connection)
			{
				var items = Connection.Query<SettingItem>("select DoubleValue from SettingItem where Name = ?", name);

                if (!items.Any())
                {
                    Connection.RunInTransaction(() => { Connection.Insert(new SettingItem { Name = name, DoubleValue = defaultValue }); });
                    value = defaultValue;
                    return value;
                }

				value = items.First().DoubleValue;
			}

			return value;
		}

        /// <summary>
        /// The date is converted to UTC before storing, which matches the DateTime GetSetting
        /// overloads that convert stored values back with ToLocalTime.
        /// </summary>
        public static void SetSetting(this SQLiteConnection db, string name, DateTime value)
        {
            db.InsertOrReplace(new SettingItem { Name = name, DateValue = value.ToUniversalTime() });
        }

        public static void SetSetting(string name, DateTime value)
        {
            lock (Connection)
            {
                // InsertOrReplace writes a new SettingItem whose other typed fields keep the
                // object's defaults, so each name is expected to carry one value type.
                Connection.InsertOrReplace(new SettingItem { Name = name, DateValue = value.ToUniversalTime() });
            }
        }

        /// <summary>
        /// Unlocked bool write on db. The written object carries only BoolValue.
        /// </summary>
        public static void SetSetting(this SQLiteConnection db, string name, bool value)
        {
            db.InsertOrReplace(new SettingItem { Name = name, BoolValue = value });
        }
	
		public static void SetSetting(string name, bool value)
		{
			lock(Connection)
            {
                // Under the shared lock, this writes a row holding only BoolValue for name.
                Connection.InsertOrReplace(new SettingItem { Name = name, BoolValue = value });
			}
		}

        public static void SetSetting(this SQLiteConnection db, string name, string value)
        {
            // The written object carries only StringValue, and a null value is written as given.
            db.InsertOrReplace(new SettingItem { Name = name, StringValue = value });
        }

		public static void SetSetting(string name, string value)
		{
			lock (Connection)
			{
				Connection.InsertOrReplace(new SettingItem { Name = name, StringValue = value });
			}
		}

        public static void SetSetting(this SQLiteConnection db, string name, int value)
        {
            db.InsertOrReplace(new SettingItem { Name = name, IntValue = value });
        }

		public static void SetSetting(string name, int value)
		{
			lock (Connection)
			{
				// The int write replaces the row for name with one holding this IntValue.
				Connection.InsertOrReplace(new SettingItem { Name = name, IntValue = value });
			}
		}

		public static void SetSetting(string name, double value)
		{
			lock (Connection)
			{
				// Double counterpart of the locked setters, writing only DoubleValue.
				Connection.InsertOrReplace(new SettingItem { Name = name, DoubleValue = value });
			}
		}

		/// <summary>
		/// Reads every test under the lock, then converts each Date to local time outside it. Only
		/// the returned objects change, and nothing is written back.
		/// </summary>
		public static List<CalibrationTestItem> GetCalibrationTests()
		{
			List<CalibrationTestItem> tests;
			lock (Connection)
			{
                tests = Connection.Query<CalibrationTestItem>("select * from CalibrationTestItem");
			}

            foreach (var item in tests)
            {
                item.Date = item.Date.ToLocalTime();
            }

            return tests;
		}

        public static List<CalibrationTestItem> GetCalibrationTests(this SQLiteConnection db)
        {
            List<CalibrationTestItem> tests;
            
            // Reads all tests on db without locking, then converts each Date to local time in the
            // returned objects.
            tests = db.Query<CalibrationTestItem>("select * from CalibrationTestItem");

            foreach (var item in tests)
            {
                item.Date = item.Date.ToLocalTime();
            }

            return tests;
        }

        /// <summary>
        /// Returns all local calibration tests (tests that weren't shared)
        /// </summary>
        public static List<CalibrationTestItem> GetCalibrationTestsNotShared()
        {
            List<CalibrationTestItem> tests;
            lock (Connection)
            {
                // Filters on Shared = false. Unlike GetCalibrationTests, Date is returned without
                // ToLocalTime.
                tests = Connection.Query<CalibrationTestItem>("select * from CalibrationTestItem Where Shared = ?", false);
            }

            return tests;
        }

		/// <summary>
		/// Records a new local test stamped with the current UTC time and Shared set to false, so
		/// GetCalibrationTestsNotShared returns it until it is marked shared.
		/// </summary>
		public static void SetCalibrationTest(string name, int value, int duration)
		{
			lock (Connection)
			{
				Connection.Insert(new CalibrationTestItem { Name = name, Value = value, Duration = duration, Date = DateTime.UtcNow, Shared = false });
			}
		}

		/// <summary>
		/// Upserts by Name. A name with no row is inserted with Shared set to true; otherwise, the
		/// first row with that name receives the new Value, Duration and current UTC Date, while
		/// its Shared flag and key stay as they were. Other rows with the same name are left
		/// unchanged.
		/// </summary>
		public static void SetCalibrationTestTmp(string name, int value, int duration)
		{
			lock (Connection)
			{
				var existing = Connection.Query<CalibrationTestItem>("select * from CalibrationTestItem Where Name = ?", name);
				if (existing == null || existing.Count == 0)
				{
					// shared test that doesn't exist in db yet
					Connection.Insert(new CalibrationTestItem { Name = name, Value = value, Duration = duration, Date = DateTime.UtcNow, Shared = true });
					return;
				}

				var existTest = existing.FirstOrDefault();
				existTest.Value = value;
				existTest.Duration = duration;
				existTest.Date = DateTime.UtcNow;
				Connection.Update(existTest);
			}
		}

        /// <summary>
        /// Sets Shared on the caller's own objects, then writes each one with InsertOrReplace
        /// inside one transaction so the batch commits together. An empty list writes nothing.
        /// </summary>
        public static void SetCalibrationTestAsShared(List<CalibrationTestItem> items)
        {
            lock (Connection)
            {
                Connection.RunInTransaction(() =>
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].Shared = true;
                            Connection.InsertOrReplace(items[i]);
                        }
                    });
            }
        }

		public static void DeleteCalibrationTest(int key)
		{
			lock (Connection)
			{
				// Deletes by primary key, and a key with no matching row deletes nothing.
				Connection.RunInTransaction(() => { Connection.Delete<CalibrationTestItem>(key); });
			}
		}

		public static void DeleteCalibrationTests()
        {
            lock (Connection)
			{
				// Removes every calibration test, both shared and local.
				Connection.RunInTransaction(() => { Connection.DeleteAll<CalibrationTestItem>(); });
			}
		}
	}
}
