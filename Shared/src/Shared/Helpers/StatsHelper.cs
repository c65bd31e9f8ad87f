/*
 * Turns the battery history in LogHelper.WholeLog into charging and discharging rates in percent
 * per hour and into time estimates, treating the log as ordered oldest first with Last() as the
 * newest entry. Rate methods return -100 when the log gives no usable span, and the estimates fall
 * back from the live rate to the log-wide average before giving up. Time estimates divide the
 * percent gap to a target by a rate, and the full-charge estimate adds the time spent at 100%
 * before the state becomes Full. The estimate methods store the rate they used in the public
 * static fields, so those fields hold whatever the latest such call computed.
 */
using BatteryStatusXamarin.Services;
using Shared.Model;
using Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Helpers
{
    public static class StatsHelper
    {
        /// <summary>
        /// Charging rate in %/h last used by TimeToFullCharge, or -100; it is not updated when the
        /// level is already at or above the target.
        /// </summary>
        public static double CurrentChargingRate;
        /// <summary>
        /// Discharging rate in %/h last used by RemainingTime or RemainingTimeAverage; it may hold
        /// -100 or another non-positive value when no estimate was possible.
        /// </summary>
        public static double CurrentDischargingRate;
        public static double AverageChargingRate;

        /// <summary>
        /// On external power this returns the charging text; otherwise it measures from the time
        /// returned by LogHelper.GetFirstEntryAfterLastCharge up to now and formats that span.
        /// </summary>
        public static string GetTimeSinceLastCharge(IBattery battery)
        {
            if (battery.PowerSource != PowerSource.Battery)
                return AppResources.ChargingText;

            TimeSpan timeSinceLastCharge = TimeSpan.Zero;
            var lastCharge = LogHelper.GetFirstEntryAfterLastCharge();
            // Year 1 is default(DateTime), so an unset timestamp is treated like a missing one and
            // leaves the span at zero.
            if (lastCharge != null && lastCharge.HasValue && lastCharge.Value.Year > 1)
                timeSinceLastCharge = DateTime.Now - lastCharge.Value;

            // A zero span stands for no usable timestamp and reads as not available.
            if (timeSinceLastCharge == TimeSpan.Zero)
                return AppResources.NotAvailableShort;
            // Duration() takes the absolute value, so a timestamp less than a minute ahead of the
            // clock also counts as just finished.
            if (timeSinceLastCharge.Duration().TotalMinutes < 1)
                return AppResources.StatsTimeSinceLastChargeJustFinished;
            string txt = "";
            ParseTime.ParseTimeToText(out txt, timeSinceLastCharge.Duration(), false);
            return txt;
        }

        /// <summary>
        /// Estimates the time for the level to fall to refLevel from the live discharging rate,
        /// tempered by the log average. Example: level 80, refLevel 20, a live rate of 0.4 %/h
        /// (below 0.6) and an average of 8 %/h give a blended 4.2 %/h and 60 / 4.2 ≈ 14.3 hours.
        /// </summary>
        public static TimeSpan RemainingTime(IBattery battery, int refLevel)
        {
            int level = battery.Level;
            if (level <= refLevel)
                return TimeSpan.Zero;
            CurrentDischargingRate = GetCurrentDischargingRate(battery);
            // -100 marks that no blending happened; the check below relies on it.
            double averageDischargingRate = -100;

            // No live rate, including the -100 sentinel, means the average alone is used; a
            // positive rate under 0.6 %/h is averaged evenly with the log-wide rate.
            if (CurrentDischargingRate <= 0)
                CurrentDischargingRate = AverageDischargingRate();
            else if (CurrentDischargingRate < 0.6)
            {
                averageDischargingRate = AverageDischargingRate();
                CurrentDischargingRate = (CurrentDischargingRate + averageDischargingRate) / 2;
            }

            // Catches a missing average in either path: without a blend, a non-positive rate; with
            // a blend, an average of -100 leaves this variable equal to the sentinel, so a mix
            // like (0.4 - 100) / 2 never reaches the division.
            if (averageDischargingRate == -100 && CurrentDischargingRate <= 0)
                return TimeSpan.Zero;
            double hours = (level - refLevel) / CurrentDischargingRate;
            // Non-positive or NaN hours are reported as zero, the same as no estimate.
            if (hours <= 0 || Double.IsNaN(hours))
                return TimeSpan.Zero;
            return TimeSpan.FromHours(hours);
        }

        /// <summary>
        /// Like RemainingTime but using only the log-wide discharging rate, which it stores even
        /// when it is -100. Example: level 50, refLevel 0 and 5 %/h give 10 hours.
        /// </summary>
        public static TimeSpan RemainingTimeAverage(int level, int refLevel)
        {
            if (level <= refLevel)
                return TimeSpan.Zero;
            double averageDischargingRate = AverageDischargingRate();
            CurrentDischargingRate = averageDischargingRate;
            if (averageDischargingRate <= 0)
                return TimeSpan.Zero;
            double hours = (level - refLevel) / averageDischargingRate;
            if (hours <= 0 || Double.IsNaN(hours))
                return TimeSpan.Zero;
            return TimeSpan.FromHours(hours);
        }

        /// <summary>
        /// Format: 0: 0h 0m; 1: 0:0 no seconds; 2: 0h 0m (0:0)
        /// </summary>
        public static string RemainingTimeString(IBattery battery, bool average, int format, int refLevel)
        {
            TimeSpan timeSpan = average ? RemainingTimeAverage(battery.Level, refLevel) : RemainingTime(battery, refLevel);
            // A zero span with a positive reference means the level is already at or below it or
            // no rate exists, and both show as "0"; with refLevel 0 a zero span goes on to the
            // formatters.
            if (timeSpan == TimeSpan.Zero && refLevel > 0)
                return "0";
            string time = "";
            if (format == 0)
                ParseTime.ParseTimeToText(out time, timeSpan, false);
            else if (format == 1)
                time = ParseTime.EmptyDateTime(timeSpan, false);
            else if (format == 2)
            {
                ParseTime.ParseTimeToText(out time, timeSpan, false);
                // If the text part is blank, the clock part is not appended and not available is
                // shown instead.
                if (string.IsNullOrWhiteSpace(time))
                    return AppResources.NotAvailableShort;
                time += string.Format(" ({0})", ParseTime.EmptyDateTime(timeSpan, false));
            }
            // Also covers a format other than 0, 1 or 2, which leaves time empty.
            if (string.IsNullOrWhiteSpace(time))
                time = AppResources.NotAvailableShort;
            return time;
        }

        /// <summary>
        /// Hours to reach refLevel are the percent left divided by the charging rate, plus the
        /// learned trickle time when one exists. Example: refLevel 100, level 70 and 20 %/h give
        /// 1.5 h, and a 0.5 h trickle average makes 2 h. With startup true there is no fallback to
        /// the log average.
        /// </summary>
        public static string TimeToFullCharge(bool startup, IBattery battery, int format = 0, int refLevel = 100)
        {
            // This value is divided by a %/h rate, so the result is hours.
            int percentToFull = refLevel - battery.Level;
            if (percentToFull <= 0)
            {
                // At or above the target, a charge to 100 that has not reached Full still shows
                // the trickle time left.
                if (refLevel == 100 && battery.ChargingState != ChargingState.Full)
                {
                    // On battery power this is -100, so a 100% level that is not Full and not
                    // plugged in yields an empty string.
                    double trickleHours = GetTrickleChargingTime((int)battery.PowerSource);
                    if (trickleHours == -100)
                        return "";
                    string time2 = "";
                    if (format == 0)
                        ParseTime.ParseHours(trickleHours, out time2);
                    else if (format == 1)
                        time2 = ParseTime.EmptyDateTime(TimeSpan.FromHours(trickleHours), false);
                    else if (format == 2)
                    {
                        ParseTime.ParseHours(trickleHours, out time2);
                        time2 += string.Format(" ({0})", ParseTime.EmptyDateTime(TimeSpan.FromHours(trickleHours), false));
                    }
                    return time2;
                }
                if (refLevel == 100)
                    return AppResources.StatsTimeToFullChargeFull;
                // A reached target below 100 returns the UnplugNow text without its last
                // character; the resource must not be empty or Substring throws.
                return AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1);
            }
            CurrentChargingRate = GetCurrentChargingRate(battery);
            // Outside startup a missing live rate falls back to the log-wide rate for the current
            // power source; at startup a missing live rate ends in not available.
            if (!startup && CurrentChargingRate == -100)
                CurrentChargingRate = GetAverageChargingRate((int)battery.PowerSource);

            if (CurrentChargingRate == -100)
                return AppResources.NotAvailableShort;
            string time = "";
            // Both rate sources give either -100 or at least 1 %/h for a level below 100, so with
            // refLevel at most 100 this never divides by zero.
            double hours = percentToFull / CurrentChargingRate;
            // The trickle estimate is added whenever known, for targets below 100 as well.
            double ttft = GetTrickleChargingTime((int)battery.PowerSource);
            if (ttft != -100)
                hours += ttft;

            if (format == 0)
                ParseTime.ParseHours(hours, out time);
            else if (format == 1)
                time = ParseTime.EmptyDateTime(TimeSpan.FromHours(hours), false);
            else if (format == 2)
            {
                ParseTime.ParseHours(hours, out time);
                time += string.Format(" ({0})", ParseTime.EmptyDateTime(TimeSpan.FromHours(hours), false));
            }
            return time;
        }

        /// <summary>
        /// Finds out the approximate amount of time battery is charging with nearly full battery;
        /// while such a phase is running, the time it still has left.
        /// </summary>
        /// <returns>Count in hours, -100 if not preset yet.</returns>
        public static double GetTrickleChargingTime(int powerSource)
        {
            // Without a charger there is no trickle phase to measure.
            if (powerSource == (int)PowerSource.Battery)
                return -100;
            List<double> list = new List<double>();
            // Scans adjacent pairs: a 100% not-Full charging entry followed by a Full one on the
            // same source adds their gap in hours, and a 99% not-Full entry followed directly by
            // 100% Full adds 0. Example: two such entries 40 minutes apart add about 0.67 h.
            for (int i = 0; i < LogHelper.WholeLog.Count - 1; i++)
            {
                // From 100
                if (LogHelper.WholeLog[i].IsCharging
                    && LogHelper.WholeLog[i].Percent == 100 && LogHelper.WholeLog[i].ChargingState != (int)ChargingState.Full
                    && LogHelper.WholeLog[i + 1].IsCharging
                    && LogHelper.WholeLog[i + 1].Percent == 100 && LogHelper.WholeLog[i + 1].ChargingState == (int)ChargingState.Full
                    && LogHelper.WholeLog[i].PowerSource == powerSource && LogHelper.WholeLog[i + 1].PowerSource == powerSource)
                {
                    TimeSpan difference = (LogHelper.WholeLog[i + 1].Time - LogHelper.WholeLog[i].Time).Duration();
                    // Gaps of 3 hours or more are left out of the average.
                    if (difference.TotalHours < 3)
                        list.Add(difference.TotalHours);
                }
                // From 99
                else if (LogHelper.WholeLog[i].IsCharging
                    && LogHelper.WholeLog[i].Percent == 99 && LogHelper.WholeLog[i].ChargingState != (int)ChargingState.Full
                    && LogHelper.WholeLog[i + 1].IsCharging
                    && LogHelper.WholeLog[i + 1].Percent == 100 && LogHelper.WholeLog[i + 1].ChargingState == (int)ChargingState.Full
                    && LogHelper.WholeLog[i].PowerSource == powerSource && LogHelper.WholeLog[i + 1].PowerSource == powerSource)
                {
                    list.Add(0);
                }
            }
            // A non-empty list implies at least two log entries, so Last() below cannot fail on an
            // empty log.
            if (list.Count == 0)
                return -100;
            double averageChargingTime = list.Average();

            LogItem last = LogHelper.WholeLog.Last();
            // If the newest entry is still in the 100% not-Full phase, the loop walks back to the
            // oldest entry of that unbroken run and subtracts the time since it from the average.
            // Example: an average of 0.5 h and a run that began 20 minutes ago leave about 0.17 h;
            // at or past the average the result is -100.
            if (last.Percent == 100 && last.IsCharging && last.ChargingState != (int)ChargingState.Full)
            {
                LogItem previous = null;
                int index = 0;

                while(previous == null || (previous != null && previous.Percent == 100 && (previous.IsCharging && previous.ChargingState != (int)ChargingState.Full)))
                {
                    if (previous != null)
                        last = previous;
                    index++;
                    // Stops at the start of the log when every earlier entry is in this phase.
                    if (LogHelper.WholeLog.Count - 1 - index < 0)
                        break;
                    previous = LogHelper.WholeLog[LogHelper.WholeLog.Count - 1 - index];
                }

                var difference = DateTime.Now.Subtract(last.Time);
                if (averageChargingTime - difference.Duration().TotalHours <= 0)
                    return -100;
                averageChargingTime -= difference.Duration().TotalHours;
            }

            return averageChargingTime;
        }

        /// <summary>
        /// Charging rate in %/h
        /// </summary>
        /// <returns>-100 if not present yet</returns>
        public static double GetAverageChargingRate(int powerSource)
        {
            if (powerSource == (int)PowerSource.Battery)
                return -100;
            if (LogHelper.WholeLog == null)
                return -100;
            LogItem entryIn = null;
            List<Tuple<int, double>> list = new List<Tuple<int, double>>();
            // Splits the log into charging sessions on this power source that start below 100%. A
            // session ends at the entry before one that is not charging or is on another source,
            // kept only if it spans 2 minutes or more; or it ends at an entry reaching 100% or at
            // the log's last entry, which is included with no minimum span.
            for (int i = 0; i < LogHelper.WholeLog.Count; i++)
            {
                if (entryIn == null && LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].PowerSource == powerSource && LogHelper.WholeLog[i].Percent < 100)
                    entryIn = LogHelper.WholeLog[i];
                else if (entryIn != null && (!LogHelper.WholeLog[i].IsCharging || (LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].PowerSource != powerSource)))
                {
                    LogItem entry = LogHelper.WholeLog[i - 1];
                    TimeSpan difference = (entry.Time - entryIn.Time).Duration();
                    if (difference.TotalMinutes >= 2)
                    {
                        list.Add(new Tuple<int, double>(entry.Percent - entryIn.Percent, difference.TotalHours));
                    }
                    entryIn = null;
                }
                else if (entryIn != null && LogHelper.WholeLog[i].IsCharging && (LogHelper.WholeLog[i].Percent >= 100 || i == LogHelper.WholeLog.Count - 1))
                {
                    LogItem entry = LogHelper.WholeLog[i];
                    list.Add(new Tuple<int, double>(entry.Percent - entryIn.Percent, (entry.Time - entryIn.Time).Duration().TotalHours));
                    entryIn = null;
                }
            }

            // Each session's rate is weighted by its share of total time, so the sum equals total
            // percent over total hours. Example: 20% in 1 h and 30% in 0.5 h give 50 / 1.5 ≈ 33.3
            // %/h.
            var wholeTime = list.Sum(s => s.Item2);
            double rate = 0;
            foreach (var r in list)
            {
                rate += (r.Item1 / r.Item2)*(r.Item2/wholeTime);
            }

            // No sessions, or an average under 1 %/h, count as no data.
            if (list.Count == 0 || rate < 1)
                return -100;
            return rate;
        }

        /// <summary>
        /// Charging rate in %/h
        /// </summary>
        /// <returns>-100 if not preset yet</returns>
        public static double GetCurrentChargingRate(IBattery battery)
        {
            // At 100% on external power the rate is reported as 0 rather than -100.
            if (battery.Level == 100 && battery.PowerSource != PowerSource.Battery)
                return 0;
            if (LogHelper.WholeLog == null)
                return -100;
            // Only applies when the newest log entry is charging and the device is on external
            // power. The walk goes back from the second-newest entry until it finds where the
            // current session starts, and the rate is the level gained since that point divided by
            // the hours up to the first later 100% entry, or up to now.
            if (LogHelper.WholeLog.Count > 1 && LogHelper.WholeLog?.Last().IsCharging == true && battery.PowerSource != PowerSource.Battery)
            {
                int level = battery.Level;
                double rate = 0;
                DateTime end = DateTime.Now;
                for (int i = LogHelper.WholeLog.Count - 2; i >= 0; i--)
                {
                    // An entry that is not charging or is on another source means the session
                    // began at the next newer entry.
                    if (!LogHelper.WholeLog[i].IsCharging ||
                        LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].PowerSource != (int)battery.PowerSource)
                    {
                        for (int j = i + 2; j < LogHelper.WholeLog.Count; j++)
                            if (LogHelper.WholeLog[j].Percent == 100)
                            {
                                end = LogHelper.WholeLog[j].Time;
                                break;
                            }

                        TimeSpan difference1 = (end - LogHelper.WholeLog[i + 1].Time).Duration();
                        int differencePercent1 = level - LogHelper.WholeLog[i + 1].Percent;
                        if (differencePercent1 <= 0)
                            break;
                        rate = differencePercent1 / difference1.TotalHours;
                        break;
                    }
                    else if (i == 0)
                    {
                        // Reaching the oldest entry means the whole log is one session starting
                        // there.
                        for (int j = i + 1; j < LogHelper.WholeLog.Count; j++)
                            if (LogHelper.WholeLog[j].Percent == 100)
                            {
                                end = LogHelper.WholeLog[j].Time;
                                break;
                            }

                        TimeSpan difference2 = (end - LogHelper.WholeLog[i].Time).Duration();
                        int differencePercent2 = level - LogHelper.WholeLog[i].Percent;
                        if (differencePercent2 <= 0)
                            break;
                        rate = differencePercent2 / difference2.TotalHours;
                        break;
                    }
                    else if (LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].PowerSource == (int)battery.PowerSource)
                    {
                        // A drop in level between this entry and the next, with at least 5 newer
                        // entries, restarts the session at the next entry.
                        int differencePercent = LogHelper.WholeLog[i + 1].Percent - LogHelper.WholeLog[i].Percent;
                        int newerCount = LogHelper.WholeLog.Count - i - 1;
                        if (differencePercent < 0 && newerCount >= 5)
                        {
                            for (int j = i + 1; j < LogHelper.WholeLog.Count; j++)
                                if (LogHelper.WholeLog[j].Percent == 100)
                                {
                                    end = LogHelper.WholeLog[j].Time;
                                    break;
                                }

                            TimeSpan difference1 = (end - LogHelper.WholeLog[i + 1].Time).Duration();
                            differencePercent = level - LogHelper.WholeLog[i + 1].Percent;
                            if (differencePercent <= 0)
                                break;
                            rate = differencePercent / difference1.TotalHours;
                            break;
                        }

                        // end is still now here, so this is the age of entry i; once it reaches 1
                        // hour the window stops growing, and beyond 2 hours the start moves one
                        // entry newer. Example: level 60 now and 50% at an age of 1.2 h give 10 /
                        // 1.2 ≈ 8.3 %/h.
                        TimeSpan difference = (end - LogHelper.WholeLog[i].Time).Duration();
                        double hours = difference.TotalHours;
                        if (hours >= 1)
                        {
                            int differenceInt = 0;
                            if (hours > 2)
                                differenceInt = 1;
                            for (int j = i + 1 + differenceInt; j < LogHelper.WholeLog.Count; j++)
                                if (LogHelper.WholeLog[j].Percent == 100)
                                {
                                    end = LogHelper.WholeLog[j].Time;
                                    break;
                                }

                            var difference1 = (end - LogHelper.WholeLog[i + differenceInt].Time).Duration();
                            differencePercent = level - LogHelper.WholeLog[i + differenceInt].Percent;
                            if (differencePercent <= 0)
                                break;
                            rate = differencePercent / difference1.TotalHours;
                            break;
                        }
                    }
                }
                // A loop that broke without a rate leaves 0, which like any rate under 1 %/h
                // becomes -100.
                if (rate < 1)
                    return -100;

                return rate;
            }
            return -100;
        }

        /// <summary>
        /// Discharging rate in %/h
        /// </summary>
        /// <returns>-100 if not present yet</returns>
        public static double GetCurrentDischargingRate(IBattery battery)
        {
            if (LogHelper.WholeLog == null)
                return -100;
            // Needs the newest entry to be discharging; the rate is measured back from that
            // entry's time, not from now.
            if (LogHelper.WholeLog.Count > 1 && LogHelper.WholeLog?.Last().IsCharging == false)
            {
                LogItem start = LogHelper.WholeLog.Last();
                double rate = -1;

                // Discharging entries less than an hour older than the newest, whose level did not
                // rise into the next entry, are skipped. The walk stops at the first entry that is
                // charging, is the oldest, is at least an hour old, or is lower than its newer
                // neighbour, and that entry becomes the start.
                for (int i = LogHelper.WholeLog.Count - 2; i >= 0; i--)
                {
                    if (!LogHelper.WholeLog[i].IsCharging && i != 0)
                    {
                        var difference4 = start.Time.Subtract(LogHelper.WholeLog[i].Time);
                        difference4 = difference4.Duration();
                        if (!(difference4.TotalHours >= 1) && LogHelper.WholeLog[i].Percent >= LogHelper.WholeLog[i + 1].Percent)
                            continue;
                    }
                    var difference = start.Time - LogHelper.WholeLog[i].Time;
                    difference = difference.Duration();
                    int differencePercent = LogHelper.WholeLog[i].Percent - start.Percent;
                    // Only a span of at least a minute with a positive drop sets a rate; otherwise
                    // -1 remains and becomes -100. Example: 80% an hour and a quarter before the
                    // newest entry at 70% gives 8 %/h.
                    if (difference.TotalMinutes >= 1 && differencePercent > 0)
                        rate = differencePercent / difference.TotalHours;
                    break;
                }

                if (rate < 0)
                    return -100;

                return rate;
            }
            return -100;
        }

        /// <summary>
        /// Discharging rate in %/h
        /// </summary>
        /// <returns>-100 if not present yet</returns>
        public static double AverageDischargingRate()
        {
            if (LogHelper.WholeLog == null)
                return -100;
            LogItem entryOut = null;
            List<Tuple<int, double>> list = new List<Tuple<int, double>>();
            // Splits the log into discharging segments opened by a non-charging entry. A segment
            // closes at a charging entry, ending at the entry before it and dropped when that
            // entry has the opening entry's time; at the log's last entry, which is included; or
            // when the level rises above the opening level, ending at the entry before. The
            // closing entry never opens the next segment.
            for (int i = 0; i < LogHelper.WholeLog.Count; i++)
            {
                if (entryOut == null && LogHelper.WholeLog[i].IsCharging == false)
                    entryOut = LogHelper.WholeLog[i];
                else if (entryOut != null && LogHelper.WholeLog[i].IsCharging == true)
                {
                    LogItem entry = LogHelper.WholeLog[i - 1];
                    if (entryOut.Time != entry.Time)
                        list.Add(new Tuple<int, double>(entryOut.Percent - entry.Percent, (entry.Time - entryOut.Time).Duration().TotalHours));
                    entryOut = null;
                }
                else if (entryOut != null && LogHelper.WholeLog[i].IsCharging == false && i == LogHelper.WholeLog.Count - 1)
                {
                    LogItem entry = LogHelper.WholeLog[i];
                    list.Add(new Tuple<int, double>(entryOut.Percent - entry.Percent, (entry.Time - entryOut.Time).Duration().TotalHours));
                    entryOut = null;
                }
                else if (entryOut != null && LogHelper.WholeLog[i].IsCharging == false && LogHelper.WholeLog[i].Percent > entryOut.Percent)
                {
                    LogItem entry = LogHelper.WholeLog[i - 1];
                    if (entryOut.Time != entry.Time)
                        list.Add(new Tuple<int, double>(entryOut.Percent - entry.Percent, (entry.Time - entryOut.Time).Duration().TotalHours));
                    entryOut = null;
                }
            }

            // Time-weighted like the charging average, giving total drop over total hours: 10% in
            // 2 h and 6% in 1 h give 16 / 3 ≈ 5.3 %/h.
            var wholeTime = list.Sum(s => s.Item2);
            double rate = 0;
            foreach (var r in list)
            {
                rate += (r.Item1 / r.Item2) * (r.Item2 / wholeTime);
            }

            // Unlike the charging average there is no lower bound, so 0 or a negative rate can be
            // returned.
            if (list.Count == 0)
                return -100;
            return rate;
        }
    }
}
