/*
 * Keeps a static, lazily loaded list of scheduled custom modes and registers or cancels their
 * start and end events through the settings service. LoadScheduledModes fills the cached list from
 * the database, drops rows whose custom mode no longer exists and builds their display text.
 * UnscheduleAllModes loads the list only if it was never loaded, and RescheduleAllModes cancels
 * every event before scheduling them all again. ScheduleMode and UnscheduleMode derive event ids
 * with the same formulas, so the two must stay identical for cancellation to match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BatteryStatusXamarin.Services;
using Shared.Model;
using Shared.Resources;
using SQLite;

namespace Shared.Helpers {
    public static class ScheduledModesHelper {
        /// <summary>
        /// Cache shared by all methods; it is null until LoadScheduledModes runs and is replaced
        /// wholesale on each load.
        /// </summary>
        private static ObservableCollection<ScheduledCustomMode> ScheduledModeList;

        public static void UnscheduleAllModes(SQLiteConnection conn, ObservableCollection<CustomMode> CustomModeList, IAppInfo appInfo,
            ISettingsService settingsService) {
            if (ScheduledModeList == null)
                LoadScheduledModes(conn, CustomModeList, appInfo);

            foreach (var s in ScheduledModeList) {
                UnscheduleMode(s, settingsService);
            }
        }

        public static void RescheduleAllModes(SQLiteConnection conn, ObservableCollection<CustomMode> CustomModeList, IAppInfo appInfo,
            ISettingsService settingsService) {
            // Cancelling first also guarantees the cache is loaded before the loop below reads it.
            UnscheduleAllModes(conn, CustomModeList, appInfo, settingsService);

            foreach (var s in ScheduledModeList) {
                ScheduleMode(s, settingsService);
            }
        }

        public static void ScheduleMode(ScheduledCustomMode mode, ISettingsService settingsService) {
            // Index i is a position in DaysOfWeekList, 0 for Monday through 6 for Sunday, and each
            // enabled day gets one start event and one end event.
            for (var i = 0; i < mode.DaysOfWeekList.Count; i++) {
                if (mode.DaysOfWeekList[i]) {
                    var time = GetNearestTimeForSchedule(i, mode.StartTime);
                    // Start ids use odd millions and end ids even millions per day. For row id 5,
                    // Monday gives 1000005 and 2000005, and Tuesday gives 3000005 and 4000005; ids
                    // stay distinct while row ids are below 1000000.
                    var notId = 1000000 + 2000000 * i + mode.Id;
                    settingsService.ScheduleSettingMode(time, notId, mode.ModeId, true);

                    var time2 = GetNearestTimeForSchedule(i, mode.EndTime);
                    var notId2 = 2000000 + 2000000 * i + mode.Id;
                    settingsService.ScheduleSettingMode(time2, notId2, mode.ModeId, false);
                }
            }
        }

        public static void UnscheduleMode(ScheduledCustomMode mode, ISettingsService settingsService) {
            for (var i = 0; i < mode.DaysOfWeekList.Count; i++) {
                if (mode.DaysOfWeekList[i]) {
                    var notId = 1000000 + 2000000 * i + mode.Id;
                    settingsService.CancelSettingMode(notId, mode.ModeId, true);

                    var notId2 = 2000000 + 2000000 * i + mode.Id;
                    settingsService.CancelSettingMode(notId2, mode.ModeId, false);
                }
            }
        }

        /// <summary>
        /// Returns the next local date and time on which the given day index and time of day fall.
        /// The index plus one, taken mod 7, matches DayOfWeek, where Sunday is 0. For index 0
        /// (Monday) on a Wednesday, (1 - 3 + 7) % 7 gives 5 days ahead.
        /// </summary>
        private static DateTime GetNearestTimeForSchedule(int dayOfWeek, DateTime time) {
            var now = DateTime.Today; // Kind is Local
            var nextOccurrance = now + time.TimeOfDay;
            // A stored time whose Day component is 2 moves one weekday later, so index 6 becomes 7
            // and then (7 + 1) % 7 = 1, Monday.
            if (time.Day == 2)
                dayOfWeek += 1;
            var daysToAdd = (((dayOfWeek + 1) % 7) - (int) now.DayOfWeek + 7) % 7;
            var dt = nextOccurrance.AddDays(daysToAdd);

            // If the target is today but its time is now or already past, the next occurrence is a
            // week later.
            if (daysToAdd == 0) { //Today
                if (DateTime.Now.TimeOfDay >= time.TimeOfDay)
                    dt = dt.AddDays(7);
            }

            return dt;
        }

        public static ObservableCollection<ScheduledCustomMode> LoadScheduledModes(SQLiteConnection conn, ObservableCollection<CustomMode> CustomModeList,
            IAppInfo appInfo) {
            // Reset before loading, so any failure below leaves an empty list as both the cache
            // and the return value.
            ScheduledModeList = new ObservableCollection<ScheduledCustomMode>();

            try {
                List<ScheduledCustomMode> modes = null;
                lock (conn) {
                    modes = DbHelper.GetAllScheduledCustomModes(conn);
                }

                // Orphaned rows are deleted from the database and removed from the list, and i
                // steps back so the element that moved into this slot is not skipped. When
                // CustomModeList is null, no row is checked.
                for (var i = 0; i < modes.Count; i++) {
                    if (CustomModeList != null) {
                        var customMode = CustomModeList.FirstOrDefault(s => s.Id == modes[i].ModeId);
                        if (customMode != null) {
                            modes[i].Name = customMode.Name;
                        } else {
                            DbHelper.DeleteScheduledCustomMode(modes[i].Id);
                            modes.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }

                    modes[i].DaysOfWeekList = ScheduledCustomMode.ParseDayList(modes[i].DaysOfWeek);
                    if (modes[i].DaysOfWeekList.TrueForAll(s => s)) {
                        modes[i].Days = AppResources.AllDays;
                    } else {
                        var result = "";
                        var dnames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                        for (var j = 0; j < modes[i].DaysOfWeekList.Count; j++) {
                            // List index j maps to AbbreviatedDayNames index (j + 1) % 7 because
                            // that array starts with Sunday. Monday and Wednesday give "Mon, Wed,
                            // ", and the trims below remove the trailing space and comma.
                            result += modes[i].DaysOfWeekList[j] ? dnames[(j + 1) % 7] + ", " : "";
                        }
                        result = result.Trim().TrimEnd(",".ToCharArray());
                        modes[i].Days = $"{AppResources.Days}: {result}";
                    }

                    modes[i].TimeInterval =
                        $"{AppResources.Time}: {modes[i].StartTime.ToString("t")} - {modes[i].EndTime.ToString("t")}";
                }

                ScheduledModeList = new ObservableCollection<ScheduledCustomMode>(modes);
            } catch (Exception ex) {
                appInfo.ExceptionReport(ex, "LoadScheduledModes");
            }

            return ScheduledModeList;
        }
    }
}
