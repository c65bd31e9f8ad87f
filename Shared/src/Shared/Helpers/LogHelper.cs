/*
 * Mirrors the LogItem table in a static in-memory list ordered by time, working through the shared
 * DbHelper.Connection. Times are stored in UTC and held in memory in local time, and TemperatureF
 * is derived from Temperature whenever items are loaded or added. Until LoadWholeLog or a delete
 * method assigns the list, AddEntryToWholeLog and AddEntries leave it untouched, although
 * AddEntries still writes to the database. DeleteOldData prunes rows by age using the
 * GatherDataPeriod settings.
 */
using Shared.Model;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System;
using System.Threading.Tasks;

namespace Shared.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Stays null until LoadWholeLog, DeleteEntries or DeleteAllData assigns a fresh list. The
        /// add methods append to whichever list is current.
        /// </summary>
        private static List<LogItem> _wholeLog;
        private static readonly object _wholeLogLock = new object();
        public static List<LogItem> WholeLog { get { return _wholeLog; } }

        /// <summary>
        /// Raised with a null sender, and only by AddEntryToWholeLog after an item has been
        /// appended.
        /// </summary>
        public static EventHandler LogUpdated;

        /// <summary>
        /// Runs on a thread-pool thread. The query runs under the connection lock, the conversion
        /// runs outside any lock, and the finished list replaces _wholeLog under _wholeLogLock.
        /// </summary>
        public static async Task LoadWholeLog()
        {
            await Task.Run(() =>
            {
                List<LogItem> temp;

                lock (DbHelper.Connection)
                {
                    temp = DbHelper.Connection.Query<LogItem>("select * from LogItem order by Time");
                }

                InitLog(ref temp);

                if (_wholeLog == null) _wholeLog = new List<LogItem>();
                lock (_wholeLogLock)
                {
                    _wholeLog = temp;
                }
            });
        }

        /// <summary>
        /// Get the first item after the last charge in the list of all items
        /// </summary>
        public static DateTime? GetFirstEntryAfterLastCharge()
        {
            // Walks backward to the last item with IsCharging set and returns the time of the item
            // after it. Example: for [A, B charging, C, D] it returns C.Time. It returns null when
            // no item is charging, when the last item is charging, or before the log is loaded.
            DateTime? firstItem = null;
            if (_wholeLog != null)
            {
                for (int i = WholeLog.Count - 1; i >= 0; i--)
                {
                    if (WholeLog[i].IsCharging)
                    {
                        if (i < WholeLog.Count - 1)
                        {
                            firstItem = WholeLog[i + 1].Time;
                        }

                        break;
                    }
                }
            }
            return firstItem;
        }

        /// <summary>
        /// Appends one item to memory only and does not write it to the database.
        /// </summary>
        public static void AddEntryToWholeLog(LogItem item)
        {
            if (_wholeLog != null)
            {
                lock (_wholeLogLock)
                {
                    _wholeLog.Add(item);
                }
                if (LogUpdated != null) LogUpdated(null, EventArgs.Empty);
            }
        }
        public static void AddEntries(List<LogItem> entries)
        {
            foreach (var item in entries)
            {
                // Time is converted to UTC for storage and back to local after the insert, which
                // changes the caller's items. Example: a Temperature of 25 gives TemperatureF 25 *
                // 9 / 5 + 32 = 77.
                item.Time = item.Time.ToUniversalTime();
                item.TemperatureF = item.Temperature * 9 / 5 + 32;
            }

            lock (DbHelper.Connection)
            {
                DbHelper.Connection.InsertAll(entries, runInTransaction: true);
            }

            foreach (var item in entries)
            {
                item.Time = item.Time.ToLocalTime();
            }

            lock (_wholeLogLock)
            {
                // Entries are appended at the end without sorting, so the list stays time-ordered
                // only if they are newer than the existing items.
                if (_wholeLog != null) _wholeLog.AddRange(entries);
            }
        }

        /// <summary>
        /// Deletes the given items and rebuilds _wholeLog from the database within the same
        /// transaction. A null list does nothing.
        /// </summary>
        public static void DeleteEntries(List<LogItem> toDelete)
        {
            if (toDelete == null)
            {
                return;
            }

            lock (DbHelper.Connection)
            {
                DbHelper.Connection.RunInTransaction(() =>
                {
                    for (int i = 0; i < toDelete.Count; i++)
                    {
                        // Each item's Time is converted to UTC in place before Delete, so the
                        // caller's objects are left holding UTC times.
                        toDelete[i].Time = toDelete[i].Time.ToUniversalTime();
                        DbHelper.Connection.Delete(toDelete[i]);
                    }

                    var tmp = DbHelper.Connection.Query<LogItem>("select * from LogItem order by Time");
                    InitLog(ref tmp);
                    lock (_wholeLogLock)
                    {
                        _wholeLog = tmp;
                    }
                });
            }
        }

        public static void DeleteAllData()
        {
            List<LogItem> log = null;
            lock (DbHelper.Connection)
            {
                DbHelper.Connection.RunInTransaction(() =>
                {
                    DbHelper.Connection.DeleteAll<LogItem>();
                    // Querying right after DeleteAll yields an empty list, so _wholeLog becomes
                    // empty rather than null and later appends still reach it.
                    log = DbHelper.Connection.Query<LogItem>("select * from LogItem order by Time");
                });
            }

            InitLog(ref log);
            lock (_wholeLogLock)
            {
                _wholeLog = log;
            }
        }

        /// <summary>
        /// Converts loaded rows in place: Time becomes local, and TemperatureF is computed from
        /// Temperature using the same formula as AddEntries.
        /// </summary>
        private static void InitLog(ref List<LogItem> log)
        {
            for (int i = 0; i < log.Count; i++)
            {
                log[i].Time = log[i].Time.ToLocalTime();
                log[i].TemperatureF = log[i].Temperature * 9 / 5 + 32;
            }
        }

        /// <summary>
        /// Deletes log rows older than the retention window. GatherDataPeriodValue is the count, in
        /// days when GatherDataPeriodType is 0. With the seeded type 1 and value 2, the window is
        /// ceil(30.5 * 2) = 61 days before now. Nothing is deleted when either setting is missing
        /// or the count is below 1.
        /// </summary>
        public static async Task DeleteOldData()
        {
            await Task.Run(() =>
            {
                lock (DbHelper.Connection)
                {
                    DbHelper.Connection.RunInTransaction(() =>
                    {
                        var intervalList = DbHelper.Connection.Query<SettingItem>("select IntValue from SettingItem where Name = 'GatherDataPeriodType'");
                        var valueList = DbHelper.Connection.Query<SettingItem>("select IntValue from SettingItem where Name = 'GatherDataPeriodValue'");
                        if (valueList.Count > 0 && intervalList.Count > 0)
                        {
                            int keepDataFor = valueList[0].IntValue;
                            var interval = TimeSpan.FromDays(keepDataFor);

                            if (intervalList[0].IntValue != 0) //months
                            {
                                interval = TimeSpan.FromDays(Math.Ceiling(30.5 * keepDataFor));
                            }

                            var deleteUntil = DateTime.UtcNow.Subtract(interval);

                            if (keepDataFor >= 1)
                            {
                                // Compares Time against deleteUntil expressed as ticks of the UTC
                                // cutoff.
                                DbHelper.Connection.Query<LogItem>("delete from LogItem where Time < ?", deleteUntil.Ticks);
                            }
                        }
                    });
                }
            });
        }
    }
}
