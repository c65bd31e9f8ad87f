/*
 * Stores one named setting per row, keyed by Name, with a slot for each value type it may hold.
 */
using System;
using SQLite;

namespace Shared.Model {
    public class SettingItem {
        [PrimaryKey]
        public string Name { get; set; }
        public DateTime? DateValue { get; set; }
        public bool BoolValue { get; set; }
        public int IntValue { get; set; }
        public double DoubleValue { get; set; }
        public string StringValue { get; set; }
    }
}
