/*
 * Estimates the time left on battery and the time to a full charge from logged samples held by
 * LogHelperDroid. Those samples are the entries in LogLastEntries and in WholeLog, each with a
 * time, a percent, a charging flag, a charging state and a power source. Rates are in percent per
 * hour. A "current" rate measured on the latest run is preferred, and a time-weighted "average"
 * over past runs in WholeLog is the fallback. -100 is the shared "no estimate" value, and the
 * TimeSpan methods return TimeSpan.Zero when no usable rate exists. Charging estimates also add
 * the expected time spent at 100% before the log shows Full for the same power source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using BatteryStatusXamarin.Services;
using Shared.Model;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class StatsHelperDroid
    {
        #region Discharging Rate

        /// <summary>
        /// Time until batteryLevel falls to refLevel. It is zero when the battery is already at or
        /// below that level.
        /// </summary>
        public static TimeSpan RemainingTime(int batteryLevel, int refLevel)
        {
            if (batteryLevel <= refLevel)
            {
                return TimeSpan.Zero;
            }

            var currentDischargingRate = CurrentDischargingRate();
            double avDischargingRate = -100;

            // No current rate (-100) falls back to the history average. A current rate below 0.6
            // %/h is averaged with the history, e.g. 0.4 and 1.0 give 0.7.
            if (currentDischargingRate <= 0)
            {
                currentDischargingRate = AverageDischargingRate();
            }
            else if (currentDischargingRate < 0.6)
            {
                avDischargingRate = AverageDischargingRate();

                currentDischargingRate = (currentDischargingRate + avDischargingRate)/2;
            }

            // Still no positive rate after the fallback means there is no estimate.
            if (avDischargingRate == -100 && currentDischargingRate <= 0)
            {
                return TimeSpan.Zero;
            }

            // Percent to lose divided by percent per hour gives hours, e.g. (50 - 15) / 0.7 = 50
            // hours.
            var remainingTime = (batteryLevel - refLevel)/currentDischargingRate;

            // Guards against a non-positive or NaN quotient.
            if (remainingTime <= 0 || double.IsNaN(remainingTime))
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromHours(remainingTime);
        }

        public static TimeSpan RemainingTimeAverage(int batteryLevel, int refLevel)
        {
            if (batteryLevel <= refLevel)
            {
                return TimeSpan.Zero;
            }

            // Uses only the history-based rate and ignores the current run.
            var avDischargingRate = AverageDischargingRate();

            if (avDischargingRate <= 0)
            {
                return TimeSpan.Zero;
            }

            var remainingTime = (batteryLevel - refLevel)/avDischargingRate;

            if (remainingTime <= 0)
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromHours(remainingTime);
        }

        public static double CurrentDischargingRate()
        {
            // Needs at least two recent entries with the newest not charging; otherwise the result
            // is -100.
            if (LogHelperDroid.LogLastEntries.Count > 1 && !LogHelperDroid.LogLastEntries.Last().IsCharging)
            {
                var lastLog = LogHelperDroid.LogLastEntries.Last();
                double dischargingRate = -1;

                // Walks back to the first entry that ends the run: a charging entry, the oldest
                // entry, an entry at least one hour before the newest, or a point where the level
                // rose. The span starts at entry i, for both its percent and its time.
                for (var i = LogHelperDroid.LogLastEntries.Count - 2; i >= 0; i--)
                {
                    if ((LogHelperDroid.LogLastEntries[i].IsCharging || i == 0)
                        || (lastLog.Time.Subtract(LogHelperDroid.LogLastEntries[i].Time).Duration().TotalHours >= 1 || LogHelperDroid.LogLastEntries[i].Percent < LogHelperDroid.LogLastEntries[i + 1].Percent))
                    {
                        // Measures from entry i to the newest entry, e.g. 86% at 11:00 to 80% at
                        // 12:00 gives 6 / 1 = 6 %/h.
                        var time = lastLog.Time - LogHelperDroid.LogLastEntries[i].Time;
                        var diffTime = time.Duration();

                        var percentLost = LogHelperDroid.LogLastEntries[i].Percent - lastLog.Percent;

                        // A span under one minute, or one with no loss, stops the walk with the
                        // rate still -1, which is reported as -100.
                        if (diffTime.TotalMinutes < 1 || percentLost <= 0)
                        {
                            break;
                        }

                        dischargingRate = percentLost/diffTime.TotalHours;
                        break;
                    }
                }

                if (dischargingRate < 0)
                {
                    return -100;
                }

                return dischargingRate;
            }

            return - 100;
        }

        public static double AverageDischargingRate()
        {
            LogItem logitem = null;
            // Each tuple holds percent lost and hours for one discharge stretch.
            var dischargingRateList = new List<Tuple<int, double>>(); //Percent lost in hours

            for (var i = 0; i < LogHelperDroid.WholeLog.Count; i++)
            {
                // The first non-charging entry after a reset opens a stretch. The closing tests
                // below do not run on that same entry.
                if (logitem == null && LogHelperDroid.WholeLog[i].IsCharging == false)
                {
                    logitem = LogHelperDroid.WholeLog[i];
                }
                else
                {
                    // A charging entry closes the stretch at the entry before it. Stretches of
                    // zero length are dropped.
                    if (logitem != null && LogHelperDroid.WholeLog[i].IsCharging)
                    {
                        var tempLog = LogHelperDroid.WholeLog[i - 1];

                        if (logitem.Time != tempLog.Time)
                        {
                            dischargingRateList.Add(new Tuple<int, double>(logitem.Percent - tempLog.Percent,
                                (tempLog.Time - logitem.Time).Duration().TotalHours));
                        }

                        logitem = null;
                    }
                    else 
                        if (logitem != null && LogHelperDroid.WholeLog[i].IsCharging == false && i == LogHelperDroid.WholeLog.Count - 1)
                    {
                        // The last log entry closes a still-open stretch at itself.
                        var tempLog = LogHelperDroid.WholeLog[i];

                        dischargingRateList.Add(new Tuple<int, double>(logitem.Percent - tempLog.Percent,
                            (tempLog.Time - logitem.Time).Duration().TotalHours));

                        logitem = null;
                    }
                    else
                        if (logitem != null && LogHelperDroid.WholeLog[i].IsCharging == false && LogHelperDroid.WholeLog[i].Percent > logitem.Percent)
                    {
                        // A rise in level closes the stretch at the previous entry. The entry
                        // showing the rise does not open the next stretch; the following
                        // non-charging entry does.
                        var tempLog = LogHelperDroid.WholeLog[i - 1];

                        if (logitem.Time != tempLog.Time)
                        {
                            dischargingRateList.Add(new Tuple<int, double>(logitem.Percent - tempLog.Percent,
                                (tempLog.Time - logitem.Time).Duration().TotalHours));
                        }

                        logitem = null;
                    }
                }
            }

            var totalTime = dischargingRateList.Sum(s => s.Item2);

            double avDischargingRate = 0;

            foreach (var dr in dischargingRateList)
            {
                // Weighting each rate by its share of time makes the sum equal total percent lost
                // over total hours, e.g. (10%, 2 h) and (5%, 0.5 h) give 15 / 2.5 = 6 %/h.
                avDischargingRate += (dr.Item1/dr.Item2)*(dr.Item2/totalTime);
            }

            // With no stretches the sum stays 0, and this check turns that into -100.
            if (dischargingRateList.Count == 0)
            {
                return -100;
            }

            return avDischargingRate;
        }

        #endregion

        #region Charging Rate

        public static TimeSpan TimeToFullCharge(IBattery battery, int refLevel)
        {
            // Percent still to gain, e.g. refLevel 100 and level 60 gives 40.
            var levelDiff = refLevel - battery.Level;

            if (levelDiff <= 0)
            {
                // At or past the target but not yet Full, only the expected remaining time at 100%
                // is returned.
                if (battery.ChargingState != ChargingState.Full)
                {
                    var tCTime = GetTrickleChargingTime((int) battery.PowerSource);

                    if (tCTime == -100)
                    {
                        return TimeSpan.Zero;
                    }

                    return TimeSpan.FromHours(tCTime);
                }

                return TimeSpan.Zero;
            }

            // Prefers the live rate from the current charging run, then falls back to this
            // charger's history.
            var chargingRate = GetCurrentChargingRate(battery);

            if (chargingRate == -100)
            {
                chargingRate = GetAverageChargingRate((int)battery.PowerSource);
            }

            if (chargingRate == -100)
            {
                return TimeSpan.Zero;
            }

            // Gives hours to reach the target, e.g. 40 / 20 %/h = 2 hours, plus any trickle time
            // such as 0.5 for 2.5 hours in total.
            var cTime = levelDiff/chargingRate;

            var trickleChargingTime = GetTrickleChargingTime((int)battery.PowerSource);

            if (trickleChargingTime != -100)
            {
                cTime += trickleChargingTime;
            }

            return TimeSpan.FromHours(cTime);
        }

        /// <summary>
        /// Mean hours this charger spent at 100% before the log showed charging state 2. Pairs of 3
        /// h or more are ignored. While such a phase runs, the mean less the time it has lasted. It
        /// returns -100 when there are no samples, or when the current time at 100% already exceeds
        /// the mean.
        /// </summary>
        public static double GetTrickleChargingTime(int powerSource)
        {
            // Initial support condition with PowerSourse of charger (not PC)
            if (powerSource == 0)
            {
                return -100;
            }
            // Holds one duration in hours per observed switch to Full at 100% on this power
            // source.
            var trickleChargingList = new List<double>();

            // Test for each logitem, if the charging state is charging at 100% and the following logitem is on trickle charging
            // Don't use the latest logitem in case we are on trickle charging at the moment
            for (var i = 0; i < LogHelperDroid.WholeLog.Count - 1; i++)
            {
                // A pair is entry i charging at 100% but not Full, followed by entry i+1 charging
                // at 100% and Full, both on this power source.
                if (LogHelperDroid.WholeLog[i].IsCharging && LogHelperDroid.WholeLog[i].Percent == 100 &&
                    LogHelperDroid.WholeLog[i].ChargingState != (int)ChargingState.Full &&

                    //Test if the following logitem was in trickle charging state for less than 3 hours
                    LogHelperDroid.WholeLog[i + 1].IsCharging && LogHelperDroid.WholeLog[i + 1].Percent == 100 &&
                    LogHelperDroid.WholeLog[i + 1].ChargingState == (int)ChargingState.Full &&
                    // Check that the charger is the same
                    LogHelperDroid.WholeLog[i].PowerSource == powerSource && LogHelperDroid.WholeLog[i + 1].PowerSource == powerSource
                    )
                {
                    var tCTimeSpan = (LogHelperDroid.WholeLog[i + 1].Time - LogHelperDroid.WholeLog[i].Time).Duration();

                    if (tCTimeSpan.TotalHours < 3)
                    {
                        trickleChargingList.Add(tCTimeSpan.TotalHours);
                    }
                }
                else if (LogHelperDroid.WholeLog[i].IsCharging && LogHelperDroid.WholeLog[i].Percent == 99 &&
                    LogHelperDroid.WholeLog[i].ChargingState != (int)ChargingState.Full &&

                    //Test if the following logitem was in trickle charging state for less than 3 hours
                    LogHelperDroid.WholeLog[i + 1].IsCharging && LogHelperDroid.WholeLog[i + 1].Percent == 100 &&
                    LogHelperDroid.WholeLog[i + 1].ChargingState == (int)ChargingState.Full &&
                    // Check that the charger is the same
                    LogHelperDroid.WholeLog[i].PowerSource == powerSource && LogHelperDroid.WholeLog[i + 1].PowerSource == powerSource
                    )
                {
                    // A step from 99% straight to Full at 100% counts as zero time spent at 100%.
                    trickleChargingList.Add(0);
                }
            }

            // A non-empty list also proves WholeLog has at least two entries, so the Last() call
            // below cannot fail.
            if (trickleChargingList.Count == 0)
            {
                return -100;
            }

            // Calculate mean of times
            var averageTrickleChargingTimes = trickleChargingList.Average();

            // Check if the battery is already in trickle charging state
            var lastLog = LogHelperDroid.WholeLog.Last();
            // True when the newest entry is still in the phase of charging at 100% without being
            // Full.
            if (lastLog.Percent == 100 && lastLog.IsCharging && lastLog.ChargingState != (int)ChargingState.Full)
            {
                LogItem prevItem = null;
                var prevIndex = LogHelperDroid.WholeLog.Count - 1;
                // Walks back over consecutive entries in that phase. lastLog ends as the earliest
                // of them, or as the first log entry if the whole log is in the phase. E.g. with
                // X, A, B where only A and B match, lastLog ends at A.
                do
                {
                    if (prevItem != null)
                    {
                        lastLog = prevItem; // Start transition time at the moment trickle charging begun
                    }

                    prevIndex--;
                    if (prevIndex < 0)
                    {
                        break;
                    }

                    prevItem = LogHelperDroid.WholeLog[prevIndex];

                } while (prevItem.Percent == 100 && prevItem.IsCharging && prevItem.ChargingState != (int)ChargingState.Full); // Find previous LogItem at 100%

                // Battery has been on trickle charging state for too long --> discard time
                var timeSinceTransition = (DateTime.Now - lastLog.Time);

                // Subtracts the time already spent in the phase, e.g. a mean of 0.75 h minus 0.25
                // h elapsed leaves 0.5 h. Nothing left gives -100.
                if (averageTrickleChargingTimes - timeSinceTransition.Duration().TotalHours <= 0)
                {
                    return -100;
                }
                averageTrickleChargingTimes -= timeSinceTransition.Duration().TotalHours;
            }

            return averageTrickleChargingTimes;
        }

        public static double GetAverageChargingRate(int powerSource)
        {
            // Initial support condition with PowerSourse of charger (not PC)
            if (powerSource == 0)
            {
                return -100;
            }

            LogItem logitem = null;
            // Each tuple holds percent gained and hours for one charging stretch on this power
            // source.
            var chargingRateList = new List<Tuple<int, double>>(); //Percent gained in hours

            for (var i = 0; i < LogHelperDroid.WholeLog.Count; i++)
            {
                // A stretch opens on an entry charging from this power source below 100%.
                if (logitem == null && LogHelperDroid.WholeLog[i].IsCharging && LogHelperDroid.WholeLog[i].PowerSource == powerSource && LogHelperDroid.WholeLog[i].Percent < 100)
                {
                    logitem = LogHelperDroid.WholeLog[i];
                }
                else
                {
                    // Unplugging or a change of charger closes the stretch at the previous entry.
                    // Stretches shorter than 2 minutes are dropped.
                    if (logitem != null && (LogHelperDroid.WholeLog[i].IsCharging == false || (LogHelperDroid.WholeLog[i].IsCharging && LogHelperDroid.WholeLog[i].PowerSource != powerSource)))
                    {
                        var tempLog = LogHelperDroid.WholeLog[i - 1];

                        var time = tempLog.Time - logitem.Time;

                        var diffTime = time.Duration();

                        if (diffTime.TotalMinutes >= 2)
                        {
                            chargingRateList.Add(new Tuple<int, double>(tempLog.Percent - logitem.Percent, diffTime.TotalHours));
                        }

                        logitem = null;
                    }
                    else
                    {
                        // Reaching 100%, or the end of the log while charging, closes the stretch
                        // at this entry with no minimum length.
                        if (logitem != null && LogHelperDroid.WholeLog[i].IsCharging && (LogHelperDroid.WholeLog[i].Percent >= 100 || i == LogHelperDroid.WholeLog.Count - 1))
                        {
                            var tempLog = LogHelperDroid.WholeLog[i];

                            chargingRateList.Add(new Tuple<int, double>(tempLog.Percent - logitem.Percent,
                                (tempLog.Time - logitem.Time).Duration().TotalHours));

                            logitem = null;
                        }
                    }
                }
            }

            var totalTime = chargingRateList.Sum(s => s.Item2);

            double avChargingRate = 0;

            foreach (var dr in chargingRateList)
            {
                // Time weights make the result total percent gained over total hours, e.g. (40%, 1
                // h) and (20%, 1 h) give 60 / 2 = 30 %/h.
                avChargingRate += (dr.Item1/dr.Item2)*(dr.Item2/totalTime);
            }

            // No stretches, or a rate below 1 %/h, give -100.
            if (chargingRateList.Count == 0 || avChargingRate < 1)
            {
                return -100;
            }

            return avChargingRate;
        }

        public static double GetCurrentChargingRate(IBattery battery)
        {
            // If battery level is 100% and charging by surprise, return 0 charging rate because it is a swell
            if (battery.Level == 100 && battery.PowerSource != PowerSource.Battery)
            {
                return 0;
            }

            // Needs at least two recent entries, the newest one charging, and a power source other
            // than Battery. The gain is measured up to the live battery level, not to the newest
            // log entry.
            if (LogHelperDroid.LogLastEntries.Count > 1 && LogHelperDroid.LogLastEntries.Last().IsCharging && battery.PowerSource != PowerSource.Battery)
            {
                var level = battery.Level;

                //Result in percentage/hour
                double chargingRate = 0;

                // End of the measured span. It is now, unless a later entry already reached 100%,
                // in which case that entry's time is used so time spent at 100% is left out.
                var currentTime = DateTime.Now;

                // Walks back from the second-newest entry to find where the current charging run
                // starts.
                for (var i = LogHelperDroid.LogLastEntries.Count - 2; i >= 0; i--)
                {
                    // Entry i is outside the run (not charging, or another charger), so the span
                    // starts at i+1. E.g. 40% at i+1, 1.5 h ago, with level 70 gives 30 / 1.5 = 20
                    // %/h.
                    if (LogHelperDroid.LogLastEntries[i].IsCharging == false ||
                        (LogHelperDroid.LogLastEntries[i].IsCharging && LogHelperDroid.LogLastEntries[i].PowerSource != (int)battery.PowerSource))
                    {
                        for (var j = i + 2; j < LogHelperDroid.LogLastEntries.Count; j++)
                        {
                            if (LogHelperDroid.LogLastEntries[j].Percent == 100)
                            {
                                currentTime = LogHelperDroid.LogLastEntries[j].Time;
                                break;
                            }
                        }

                        var time = currentTime - LogHelperDroid.LogLastEntries[i+1].Time;
                        var diffTime = time.Duration();

                        var percentGained = level - LogHelperDroid.LogLastEntries[i+1].Percent;

                        // No gain since the run began stops the walk with the rate 0, which is
                        // reported as -100.
                        if (percentGained <= 0)
                        {
                            break;
                        }

                        chargingRate = percentGained/diffTime.TotalHours;
                        break;
                    }

                    // Reached the oldest entry with the run still going, so the span starts at
                    // entry 0.
                    if (i == 0)
                    {
                        for (var j = i + 1; j < LogHelperDroid.LogLastEntries.Count; j++)
                        {
                            if (LogHelperDroid.LogLastEntries[j].Percent == 100)
                            {
                                currentTime = LogHelperDroid.LogLastEntries[j].Time;
                                break;
                            }
                        }

                        var time = currentTime - LogHelperDroid.LogLastEntries[i].Time;
                        var diffTime = time.Duration();

                        var percentGained = level - LogHelperDroid.LogLastEntries[i].Percent;

                        if (percentGained <= 0)
                        {
                            break;
                        }

                        chargingRate = percentGained / diffTime.TotalHours;
                        break;
                    }

                    // Entry i belongs to the run on the current charger.
                    if (LogHelperDroid.LogLastEntries[i].IsCharging && LogHelperDroid.LogLastEntries[i].PowerSource == (int)battery.PowerSource)
                    {
                        var percentDif = LogHelperDroid.LogLastEntries[i + 1].Percent - LogHelperDroid.LogLastEntries[i].Percent;
                        var numEntries = LogHelperDroid.LogLastEntries.Count - i - 1;

                        // A drop in level from i to i+1, with at least five entries after i,
                        // restarts the span at i+1.
                        if (percentDif < 0 && numEntries >= 5)
                        {
                            for (var j = i + 1; j < LogHelperDroid.LogLastEntries.Count; j++)
                            {
                                if (LogHelperDroid.LogLastEntries[j].Percent == 100)
                                {
                                    currentTime = LogHelperDroid.LogLastEntries[j].Time;
                                    break;
                                }
                            }

                            var time = currentTime - LogHelperDroid.LogLastEntries[i+1].Time;
                            var diffTime = time.Duration();

                            var percentGained = level - LogHelperDroid.LogLastEntries[i+1].Percent;

                            if (percentGained <= 0)
                            {
                                break;
                            }

                            chargingRate = percentGained/diffTime.TotalHours;
                            break;
                        }

                        // The span from entry i to now is used once it is at least an hour long,
                        // starting at i, or at i+1 when it exceeds two hours. Shorter spans keep
                        // walking back.
                        var transTime = currentTime - LogHelperDroid.LogLastEntries[i].Time;

                        transTime = transTime.Duration();

                        var transTimeHours = transTime.TotalHours;

                        if (transTimeHours >= 1)
                        {
                            var eliminateIndex = 0;

                            if (transTimeHours > 2)
                            {
                                eliminateIndex = 1;
                            }

                            for (var j = i + 1 + eliminateIndex; j < LogHelperDroid.LogLastEntries.Count; j++)
                            {
                                if (LogHelperDroid.LogLastEntries[j].Percent == 100)
                                {
                                    currentTime = LogHelperDroid.LogLastEntries[j].Time;
                                    break;
                                }
                            }

                            var time = currentTime - LogHelperDroid.LogLastEntries[i+eliminateIndex].Time;
                            var diffTime = time.Duration();

                            var percentGained = level - LogHelperDroid.LogLastEntries[i+eliminateIndex].Percent;

                            if (percentGained <= 0)
                            {
                                break;
                            }

                            chargingRate = percentGained/diffTime.TotalHours;
                            break;
                        }
                    }
                }
                
                // Covers both a walk that set no rate (0) and charging slower than 1 %/h; both
                // give -100.
                if (chargingRate < 1)
                {
                    return -100;
                }

                return chargingRate;
            }

            return -100;
        }

        #endregion
    }
}
