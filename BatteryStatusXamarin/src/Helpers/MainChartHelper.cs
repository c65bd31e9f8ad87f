/*
 * Picks the part of LogHelper.WholeLog that the main chart shows for a range index and returns it
 * as a new list in log order. Calendar ranges compare dates only, while ranges 2 and 3 are rolling
 * windows back from the current time. Index 10 opens a page for choosing a custom range instead of
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Shared.Helpers;
using Shared.Model;
using Xamarin.Forms;
using BatteryStatusXamarin.Services;


namespace BatteryStatusXamarin.Helpers
{
    public static class MainChartHelper
    {
        /// <summary>
        /// Indices outside 0 to 10 leave results null, and the List constructor then throws
        /// ArgumentNullException.
        /// </summary>
        public static List<LogItem> GetDateRange(int range)
        {
            IEnumerable<LogItem> results = null;

            switch (range)
            {
                case 0:
                    results = LogHelper.WholeLog.Where(d => d.Time.Date == DateTime.Today.Date);
                    break;
                case 1:
                    results = LogHelper.WholeLog.Where(d => d.Time.Date == (DateTime.Today.Date.Subtract(TimeSpan.FromDays(1))));
                    break;
                case 2:
                    results = LogHelper.WholeLog.Where(d => d.Time >= DateTime.Now.AddHours(-24));
                    break;
                case 3:
                    results = LogHelper.WholeLog.Where(d => d.Time >= DateTime.Now.AddHours(-48));
                    break;
                case 4:
                    // Walks back from the end of the log and stops at the first charging entry,
                    // collecting the run since the last charge. Reversing restores log order. If
                    // the last entry is charging, the result is empty.
                    var lastCharge = new ObservableCollection<LogItem>();
                    for (int i = LogHelper.WholeLog.Count - 1; i >= 0; i--)
                    {
                        if (LogHelper.WholeLog[i].IsCharging)
                        {
                            break;
                        }
                        lastCharge.Add(LogHelper.WholeLog[i]);
                    }
                    results = lastCharge.Reverse();
                    
                    break;
                case 5:
                    // Subtracting 7 days and comparing with >= spans eight calendar days including
                    // today; on the 15th, entries from the 8th onward match.
                    results = LogHelper.WholeLog.Where(d => d.Time.Date >= DateTime.Today.Date.Subtract(TimeSpan.FromDays(7)));
                    break;
                case 6:
                    results = LogHelper.WholeLog.Where(d => d.Time.Date >= DateTime.Today.Date.Subtract(TimeSpan.FromDays(14)));
                    break;
                case 7:
                    results = LogHelper.WholeLog.Where(d => d.Time.Date >= DateTime.Today.Date.Subtract(TimeSpan.FromDays(30)));
                    break;
                case 8:
                    results = LogHelper.WholeLog.Where(d => d.Time.Date.Month == DateTime.Today.Date.Month && d.Time.Date.Year == DateTime.Today.Date.Year);
                    break;
                case 9:
                    // In January, the previous month is December of last year.
                    if (DateTime.Today.Date.Month > 1)
                    {
                        results = LogHelper.WholeLog.Where(d => d.Time.Date.Month == DateTime.Today.Date.Month - 1 && d.Time.Date.Year == DateTime.Today.Date.Year);
                    }
                    else
                    {
                        results = LogHelper.WholeLog.Where(d => d.Time.Date.Month == 12 && d.Time.Date.Year == DateTime.Today.Date.Year - 1);
                    }
                    break;
                case 10:
                    // Navigation is posted to the main thread and not awaited, so an empty list
                    // returns at once.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Locator.MainChart.Navigation.PushModalAsync(new Pages.DateRangeSelector());
                    });

                    return new List<LogItem>();
            }

            return new List<LogItem>(results);
        }

    }
}
