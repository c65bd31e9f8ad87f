/*
 * Defines two records. One is a stored calibration test result whose Id the database assigns on
 * insert and whose Icon is not persisted. The other is a smaller unstored record carrying only the
 * name, value and duration as 64-bit integers.
 */
using System;
using SQLite;

namespace Shared.Model {
    public class CalibrationTestItem {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }

        public DateTime Date { get; set; }
        public int Value { get; set; }
        public int Duration { get; set; }

        public string Manufacturer { get; set; }
        public string ReportedModel { get; set; }
        public string CanonicalModel { get; set; }

        public bool Shared { get; set; }

        [Ignore]
        public string Icon { get; set; }
    }

    public class CalibrationTestItemSmall {
        public string Name { get; set; }
        public long Value { get; set; }
        public long Duration { get; set; }
    }
}
