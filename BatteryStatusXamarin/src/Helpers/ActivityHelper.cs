/*
 * Estimates the remaining battery time for each activity the user chose to show. LoadActivities
 * rebuilds the static Activities list from a stored setting. It then gets video, music and
 * internet calibration figures from LoadActivityTimes, which reads the database, or from
 * LoadActivityTimesAsync, which can also call the remote service. Each activity's TimeLeft is set
 * through GetActivityTimeLeft. Service results sit in a static cache shared by both loaders, so
 * one fetch also serves later synchronous calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Services;
using SQLite;
using Shared.Helpers;
using Shared.Model;

namespace BatteryStatusXamarin.Helpers
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Service results keyed by test name, with Item1 used as the usage value and Item2 as the
        /// duration in seconds. Only LoadActivityTimesAsync writes it; it stays null until a
        /// service call returns.
        /// </summary>
        private static Dictionary<string, Tuple<long, long>> _calibrationResults;
        public static ObservableCollection<Activity> Activities { get; set; }

        /// <summary>
        /// The list is parsed only when it is null or force is true, but every activity's TimeLeft
        /// is recomputed on each call. The service is queried only when force and
        /// updateTimesFromService are both true.
        /// </summary>
        public async static Task LoadActivities(SQLiteConnection conn, IDevice device, int batteryLevel, int refLevelMin, bool force = false, bool updateTimesFromService = false)
        {
            if (Activities == null || force)
            {
                string activityIdTypes;

                lock (conn)
                {
                    activityIdTypes = DbHelper.GetSetting(conn, "ActivitiesOnNotification", "");
                }

                // Entries are "position-type" pairs separated by ';', e.g. "0-1;1-3" gives type 1
                // at position 0 and type 3 at position 1. An empty setting gives an empty list,
                // and an entry lacking either number makes the index or int.Parse throw.
                var acts = activityIdTypes.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                Activities = new ObservableCollection<Activity>();
                foreach (var act in acts)
                {
                    var pair = act.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    Activities.Add(new Activity((ActivityType) int.Parse(pair[1]), int.Parse(pair[0])));

                }
            }

            // Items 1 to 3 hold the video, music and internet figures; Item4, the response code,
            // is ignored here.
            Tuple<CalibrationTestItemSmall, CalibrationTestItemSmall, CalibrationTestItemSmall, int> info;

            if (force && updateTimesFromService)
            {
                info = await LoadActivityTimesAsync(device.Manufacturer, device.Model, (int)device.SdkVersion);
            }
            else
            {
                info = LoadActivityTimes(conn, device.Manufacturer, device.Model, (int)device.SdkVersion);               
            }
            foreach (var activity in Activities)
            {
                activity.TimeLeft = GetActivityTimeLeft(activity.ActivityType, info.Item1, info.Item2, info.Item3, batteryLevel, refLevelMin);
            }

           
        }

        /// <summary>
        /// Only video, music and internet have measured figures; other types scale one of them and
        /// keep its duration. Reading divides video usage by 1.2, and 2D games, 3D games and GPS
        /// multiply internet usage by 2.5, 4 and 5. With the internet default of 12, GPS usage
        /// becomes 60. An unmatched type gives zero.
        /// </summary>
        public static TimeSpan GetActivityTimeLeft(ActivityType type, CalibrationTestItemSmall video, CalibrationTestItemSmall music, CalibrationTestItemSmall internet, int batteryLevel, int refLevelMin)
        {
            switch (type)
            {
                case ActivityType.Video:
                    return GetActivityTimeLeftInternal(batteryLevel, video.Value, video.Duration, refLevelMin);
                case ActivityType.Music:
                    return GetActivityTimeLeftInternal(batteryLevel, music.Value, music.Duration, refLevelMin);
                case ActivityType.Internet:
                    return GetActivityTimeLeftInternal(batteryLevel, internet.Value, internet.Duration, refLevelMin);
                case ActivityType.Reading:
                    return GetActivityTimeLeftInternal(batteryLevel, video.Value / 1.2, video.Duration, refLevelMin);
                case ActivityType.Games2d:
                    return GetActivityTimeLeftInternal(batteryLevel, internet.Value * 2.5, internet.Duration, refLevelMin);
                case ActivityType.Games3d:
                    return GetActivityTimeLeftInternal(batteryLevel, internet.Value * 4, internet.Duration, refLevelMin);
                case ActivityType.GPS:
                    return GetActivityTimeLeftInternal(batteryLevel, internet.Value * 5, internet.Duration, refLevelMin);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Seconds left = (batteryLevel - refLevelMin) * duration / batteryUsage. Example: level
        /// 80, minimum 5, usage 9 and duration 1800 give 75 * 1800 / 9 = 15000 s, about 4 h 10 min.
        /// At or below the minimum the result is zero, never negative.
        /// </summary>
        public static TimeSpan GetActivityTimeLeftInternal(int batteryLevel, double batteryUsage, long duration, int refLevelMin)
        {
            if (batteryLevel <= refLevelMin)
            {
                return TimeSpan.Zero;
            }

            // Usage below 1, including zero or negative, becomes 1. This prevents division by zero
            // and caps the estimate at (level - minimum) * duration seconds.
            if (batteryUsage < 1)
            {
                batteryUsage = 1;
            }

            return TimeSpan.FromSeconds((batteryLevel - refLevelMin)*duration/batteryUsage);
        }


        /// <summary>
        /// Item4 is 2 when stored Video, Music and Internet tests all exist, 1 when any is missing,
        /// and 3 when the service call threw.
        /// </summary>
        public async static Task<Tuple<CalibrationTestItemSmall, CalibrationTestItemSmall, CalibrationTestItemSmall, int>>
            LoadActivityTimesAsync(string manufacturer, string model, int sdk)
        {
            var acts = DbHelper.GetCalibrationTests();
            int responseCode = 0;
            var testNameSuffix = "";
          
            // have to calibrate
            if (acts.Count(s => s.Name == "Video") == 0 || acts.Count(s => s.Name == "Music") == 0 || acts.Count(s => s.Name == "Internet") == 0)
            {
                responseCode = 1;

                // The service is asked only while the cache is null or empty; once it holds
                // results, later calls reuse them.
                if (_calibrationResults == null || (_calibrationResults != null && _calibrationResults.Count == 0))
                {
                    // load calibration times from service
                    try
                    {
                        // Each of the three tests in the response is also saved to the database
                        // under its name plus "Tmp", with both values cast to int.
                        _calibrationResults = await BatteryStatusWcf.GetCalibrationResultAsync(manufacturer, model, sdk);

                        if (_calibrationResults != null)
                        {
                            if (_calibrationResults.ContainsKey("Video"))
                            {
                                DbHelper.SetCalibrationTestTmp("VideoTmp", (int)_calibrationResults["Video"].Item1,
                                    (int)_calibrationResults["Video"].Item2);
                            }
                            if (_calibrationResults.ContainsKey("Music"))
                            {
                                DbHelper.SetCalibrationTestTmp("MusicTmp", (int)_calibrationResults["Music"].Item1,
                                    (int)_calibrationResults["Music"].Item2);
                            }
                            if (_calibrationResults.ContainsKey("Internet"))
                            {
                                DbHelper.SetCalibrationTestTmp("InternetTmp", (int)_calibrationResults["Internet"].Item1,
                                    (int)_calibrationResults["Internet"].Item2);
                            }
                        }


                    }
                    catch (Exception)
                    {
                        // On failure, lookups switch to the Tmp names, so figures saved from an
                        // earlier response can come from the stored tests loaded above.
                        responseCode = 3;
                        testNameSuffix = "Tmp";
                    }
                }
            }
            else
            {
                responseCode = 2;
            }
           
            // Defaults apply when no valid figure exists: usage 9 for video, 6 for music and 12
            // for internet, each over 1800 seconds.
            var videoInfo = SetTestDefaultValue(acts, _calibrationResults, "Video" + testNameSuffix, 9, 1800);
            var musicInfo = SetTestDefaultValue(acts, _calibrationResults, "Music" + testNameSuffix, 6, 1800);
            var internetInfo = SetTestDefaultValue(acts, _calibrationResults, "Internet" + testNameSuffix, 12, 1800);

            return new Tuple<CalibrationTestItemSmall, CalibrationTestItemSmall, CalibrationTestItemSmall, int>(videoInfo, musicInfo, internetInfo, responseCode);

        }



        /// <summary>
        /// Makes the same choice as LoadActivityTimesAsync without any service call, so Item4 is
        /// only 1 or 2.
        /// </summary>
        public static Tuple<CalibrationTestItemSmall, CalibrationTestItemSmall, CalibrationTestItemSmall, int>
         LoadActivityTimes(SQLiteConnection conn, string manufacturer, string model, int sdk)
        {
            List<CalibrationTestItem> acts;

            lock (conn)
            {
                acts = DbHelper.GetCalibrationTests(conn);
            }

            int responseCode = 0;
            var testNameSuffix = "";

                // have to calibrate
            if (acts.Count(s => s.Name == "Video") == 0 || acts.Count(s => s.Name == "Music") == 0 || acts.Count(s => s.Name == "Internet") == 0)
            {
                responseCode = 1;

                if (_calibrationResults == null || (_calibrationResults != null && _calibrationResults.Count == 0))
                {
                        // Tmp names are used only when the cache is empty; otherwise cached
                        // service results fill gaps under the plain names.
                        testNameSuffix = "Tmp";
                }
            }
            else
            {
                responseCode = 2;
            }


            var videoInfo = SetTestDefaultValue(acts, _calibrationResults, "Video" + testNameSuffix, 9, 1800);
            var musicInfo = SetTestDefaultValue(acts, _calibrationResults, "Music" + testNameSuffix, 6, 1800);
            var internetInfo = SetTestDefaultValue(acts, _calibrationResults, "Internet" + testNameSuffix, 12, 1800);
            

            return new Tuple<CalibrationTestItemSmall, CalibrationTestItemSmall, CalibrationTestItemSmall, int>(videoInfo, musicInfo, internetInfo, responseCode);
        }

        /// <summary>
        /// Takes the newest stored test with exactly this name when its Value and Duration are both
        /// positive. Otherwise it uses the cached service entry, then the defaults. Older tests
        /// with the same name are never tried.
        /// </summary>
        private static CalibrationTestItemSmall SetTestDefaultValue(List<CalibrationTestItem> acts, Dictionary<string, Tuple<long, long>> calibrationResults, string testName, int defaultValue, int defaultDuration)
        {
            var test = acts.OrderByDescending(d => d.Date).FirstOrDefault(s => s.Name == testName);
            CalibrationTestItemSmall result = null;
            if (test == null || (test != null && (test.Value <= 0 || test.Duration <= 0)))
            {
                if (calibrationResults != null && calibrationResults.ContainsKey(testName))
                {
                    // Accepted only when both items are positive, as for stored tests; otherwise
                    // the defaults are used.
                    if (calibrationResults[testName].Item1 > 0 && calibrationResults[testName].Item2 > 0)
                    {
                        result = new CalibrationTestItemSmall
                        {
                            Value = calibrationResults[testName].Item1,
                            Duration = calibrationResults[testName].Item2

                        };
                    }
                    else
                    {
                        result = new CalibrationTestItemSmall
                        {
                            Value = defaultValue,
                            Duration = defaultDuration
                        };
                    }
                }
                else
                {
                    result = new CalibrationTestItemSmall
                    {
                        Value = defaultValue,
                        Duration = defaultDuration
                    };
                }
            }
            else
            {
                // Only this branch sets Name; figures from the cache or the defaults leave it
                // null.
                result = new CalibrationTestItemSmall
                {
                    Name = test.Name,
                    Value = test.Value,
                    Duration = test.Duration
                };
            }
            return result;
        }
    }
}
