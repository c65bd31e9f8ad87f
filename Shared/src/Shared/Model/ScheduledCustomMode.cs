/*
 * Stores when a custom mode, referenced by ModeId, is switched on and off. The weekdays are kept
 * as one comma-separated string, and the display fields are not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Shared.Model {
    public class ScheduledCustomMode {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ModeId { get; set; }

        [Ignore]
        public string Name { get; set; }

        [Ignore]
        public string Days { get; set; }

        public string DaysOfWeek { get; set; }

        [Ignore]
        public List<bool> DaysOfWeekList { get; set; }

        [Ignore]
        public string TimeInterval { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Each token must parse with bool.Parse, such as True or false, or the call throws; the
        /// number of tokens sets the length of the list.
        /// </summary>
        public static List<bool> ParseDayList(string days) {
            return new List<bool>(days.Split(",".ToCharArray()).Select(s => bool.Parse(s)));
        }
    }
}
