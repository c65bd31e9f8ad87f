/*
 * Gathers battery statistics from StatsHelper into label and value rows that the statistics page
 * binds to. LoadStats reads App.Battery once and asks StatsHelper for the time since the last
 * charge and for the current and average discharging and charging rates. It formats each rate and
 * replaces the whole list, which raises a change notification so the bound view refreshes.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Shared.Helpers;
using Shared.Resources;

namespace BatteryStatusXamarin.ViewModel
{
    /// <summary>
    /// The statistics page: what StatsHelper computes from the log, as label and value rows.
    /// </summary>
    public class StatsViewModel : ViewModelBase
    {
        private List<KeyValuePair<string, string>> _stats = new List<KeyValuePair<string, string>>();

        public void LoadStats()
        {
            var battery = App.Battery;
            Stats = new List<KeyValuePair<string, string>>
            {
                Row(AppResources.StatsTimeSinceLastCharge, StatsHelper.GetTimeSinceLastCharge(battery)),
                Row(AppResources.StatsCurrentDischargingRate, Rate(StatsHelper.GetCurrentDischargingRate(battery))),
                Row(AppResources.StatsAverageDischargingRate, Rate(StatsHelper.AverageDischargingRate())),
                Row(AppResources.StatsCurrentChargingRate, Rate(StatsHelper.GetCurrentChargingRate(battery))),
                Row(AppResources.StatsAverageChargingRate, Rate(StatsHelper.GetAverageChargingRate((int)battery.PowerSource)))
            };
        }

        private static KeyValuePair<string, string> Row(string label, string value)
        {
            return new KeyValuePair<string, string>(label, value);
        }

        /// <summary>
        /// Negative rates (-100) mean "no value yet".
        /// </summary>
        private static string Rate(double rate)
        {
            // A rate of 12.345 becomes "12.3% " followed by the per-hour resource text, while any
            // negative value shows the short not-available text.
            return rate < 0 ? AppResources.NotAvailableShort : string.Format("{0}% {1}", Math.Round(rate, 1), AppResources.StatsChargingRatePerHour);
        }

        public List<KeyValuePair<string, string>> Stats
        {
            get { return _stats; }
            set
            {
                _stats = value;
                // Only assigning a new list notifies the binding, because adding to the existing
                // List raises no event.
                RaisePropertyChanged(() => Stats);
            }
        }
    }
}
