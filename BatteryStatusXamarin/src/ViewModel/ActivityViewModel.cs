/*
 * Drives a screen that estimates how long the battery lasts for seven activities, and runs timed
 * calibration tests that measure real battery drain. LoadActivities reads stored video, music and
 * internet calibration values, finds the largest time-left estimate and builds the seven activity
 * rows, scaling each bar against that maximum. StartCalibrationTests checks battery range, power
 * source and connectivity, queues the chosen tests and opens the test page. NextTest, StartTest
 * and TestTimer then run each queued test for a fixed time, counting the percent dropped after the
 * level first changes. When a test ends, SaveTestResults stores the measurement, refreshes the
 * affected rows and uploads unshared results, and NextTest moves on until the queue is empty and
 * the results page opens. Battery, charger and network events are moved to the main thread before
 * they touch bound properties.
 */
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Model;
using System.Threading.Tasks;
using Shared.Resources;
using System.Collections.Generic;
using BatteryStatusXamarin.Pages;
using Shared.Model;
using BatteryStatusXamarin.CustomControls;
using Shared.Helpers;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace BatteryStatusXamarin.ViewModel
{
    public class ActivityViewModel : ViewModelBase
    {
        /// <summary>
        /// SaveTestResults stores the member name through ToString as the test name, and
        /// LoadFinishedTests matches the raw strings "Video", "Music" and "Internet", so renaming a
        /// member changes what is stored and what is recognised.
        /// </summary>
        enum TestType
        {
            Video,
            Music,
            Internet
        }

        /// <summary>
        /// Supplies the manufacturer, model and SDK version used to look up and upload calibration
        /// data, and the KeepAwake switch used while a test runs.
        /// </summary>
        IDevice _device;

        /// <summary>
        /// Length of each calibration test in minutes. It is used both in TimeSpan.FromMinutes and
        /// as seconds through "* 60.0", so 30 gives an 1800-second test and a 90-minute total when
        /// three tests are queued.
        /// </summary>
        private int _oneTestTime = 30;
        /// <summary>
        /// Queue of pending tests, filled in Internet, Video, Music order by StartCalibrationTests.
        /// NextTest starts the first entry and removes it.
        /// </summary>
        private List<TestType> _testList;

        /// <summary>
        /// Each entry is a format string whose {0} is filled with a random entry of
        /// _queriesForTesting, both for the first page and for later page changes.
        /// </summary>
        string[] _pagesForTesting = new string[]
             {
                "https://encrypted.google.com/webhp?hl=en&gl=en#safe=active&q={0}",
                "https://encrypted.google.com/webhp?hl=en&gl=en#safe=active&q={0}&tbm=isch",
             };

        string[] _queriesForTesting = new string[] { "cat", "hamster", "cherries", "tree",
            "guitar", "violin", "drums", "time", "about", "way", "day", "find", "here", "every", "few",
            "next", "today", "all", "word", "hour", "set", "road", "nyc", "tokyo", "paris", "london", "warsaw",
            "rome", "athens", "helsinki", "oslo", "fjord", "table", "letter", "sport", "office", "beach", "range",
            "grass", "library", "roof", "tea", "clock", "taxi", "sunflower", "tile", "tag", "center" };

        /// <summary>
        /// Wall-clock time of the previous timer tick. Each tick subtracts the real elapsed time
        /// rather than a fixed second, so drift in Task.Delay does not skew the countdown.
        /// </summary>
        DateTime _testLastTime;

        /// <summary>
        /// Loop condition of TestTimer. CancelTestInternal clears it, and the loop then exits after
        /// its current iteration.
        /// </summary>
        bool _testStarted;
        /// <summary>
        /// Loop condition of InternetTimer, set by InternetTest and cleared by CancelTestInternal.
        /// </summary>
        bool _internetTimerStarted;
        /// <summary>
        /// Test now running. CancelTestInternal uses it to choose what to stop, and SaveTestResults
        /// uses it as the stored name and to pick which rows to refresh.
        /// </summary>
        TestType _currentTest;

        Random _rand = new Random();

        /// <summary>
        /// Battery level used as the baseline for BatteryUsed. It is set at test start and replaced
        /// by the level seen at the first change.
        /// </summary>
        int _batteryStart;
        /// <summary>
        /// Longest time-left estimate in seconds (level * duration / percent used), used as the
        /// denominator for every bar width in CreateActivity.
        /// </summary>
        int _maxTimeLeft;

        /// <summary>
        /// Set once LoadActivities has filled all seven rows, because RefreshActivities writes rows
        /// by fixed index 0 to 6.
        /// </summary>
        bool _activitiesLoaded;
        /// <summary>
        /// This is -1 right after a test starts, until the first battery level change is seen.
        /// After that it holds the whole seconds from that change to the most recent percent drop.
        /// </summary>
        int _realDuration = 0;
        /// <summary>
        /// Elapsed seconds of the test at the first battery level change, where measurement begins.
        /// </summary>
        double _measureStart;
        Dictionary<string, Tuple<long, long>> _calibrationResults;

        public IConnectivity _connectivity;

        /// <summary>
        /// In design mode it returns before resolving any service, so _device, _connectivity and
        /// the bar width stay unset.
        /// </summary>
        public ActivityViewModel()
        {
            if (IsInDesignModeStatic)
            {
                return;
            }
            _device = Xamarin.Forms.DependencyService.Get<IDevice>();
            _connectivity = Xamarin.Forms.DependencyService.Get<IConnectivity>();

            var display = Xamarin.Forms.DependencyService.Get<IDisplay>();
            // Subtracts 66 from the screen width, so a 360 dp display gives a 294 dp bar, which is
            // the full length reached by the longest activity.
            ActivityTimeBarWidth = display.WidthDp - 24 - 12 - 30; // minus side paddings and icon width
        }

        void SetCalibrationText()
        {
            CalibratedOrNotText = AppResources.CalibrationNotYetText;
        }

        /// <summary>
        /// Each level change refreshes the requirement sign and rebuilds all rows, since every
        /// estimate scales with the current level. The work runs on the main thread because it
        /// changes bound properties.
        /// </summary>
        public void ActivityViewModel_OnBatteryLevelChange(object sender, EventArgs<int> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetMinimumBatteryIndication();
                LoadActivities();
            });
        }

        /// <summary>
        /// Runs on the main thread. If the device is plugged in while the calibration test page is
        /// the top modal page, the test is aborted, because the measurement relies on discharge
        /// from the battery. The page check compares the page's type name with the MenuType member
        /// name, so the two must keep matching.
        /// </summary>
        public void ActivityViewModel_OnChargerStatusChanged(object sender, EventArgs<Tuple<PowerSource, ChargingState>> e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                SetPowerSourceIndication();
                if (App.Battery.PowerSource != PowerSource.Battery)
                {
                    if (App.Locator.Main.MainPage.Navigation.ModalStack.Count > 0 && App.Locator.Main.MainPage.Navigation.ModalStack.Last().GetType().Name == MenuType.CalibrationTests.ToString())
                    {
                        // The alert is not awaited, so the test is cancelled and the page closed
                        // while the message is still showing.
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.TestAbort, AppResources.Ok);
                        CancelTestInternal();
                        await App.Locator.Main.MainPage.Navigation.PopModalAsync();
                    }
                }
            });
        }

        public void NetworkChanged(object sender, EventArgs<Tuple<bool, ConnectivityType>> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetInternetAvailabilityIndication();
            });
        }

        /// <summary>
        /// The range is inclusive at both ends. With a minimum of 40 and a maximum of 99, levels 40
        /// and 99 pass and 100 fails.
        /// </summary>
        void SetMinimumBatteryIndication()
        {
            if (App.Battery.Level >= _minimumBatteryLevel && App.Battery.Level <= _maximumBatteryLevel)
            {
                MinimumBatterySign = "✔";
                MinimumBatteryColor = GlobalConstants.GreenColor;
            }
            else
            {
                MinimumBatterySign = "✖";
                MinimumBatteryColor = GlobalConstants.RedColor;
            }
        }

        void SetPowerSourceIndication()
        {
            if (App.Battery.PowerSource == PowerSource.Battery)
            {
                UnpluggedSign = "✔";
                UnpluggedColor = GlobalConstants.GreenColor;
            }
            else
            {
                UnpluggedSign = "✖";
                UnpluggedColor = GlobalConstants.RedColor;
            }
        }

        void SetInternetAvailabilityIndication()
        {
            if (_connectivity.Connected)
            {
                InternetConnectionSign = "✔";
                InternetConnectionColor = GlobalConstants.GreenColor;
            }
            else
            {
                InternetConnectionSign = "✖";
                InternetConnectionColor = GlobalConstants.RedColor;
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it and exceptions are not returned to them. arg
        /// carries the video, music and internet calibration items plus a status in Item4: 1 shows
        /// the progress bar and the not-yet text, 2 shows the already-calibrated text, and any
        /// other value leaves the text as it was.
        /// </summary>
        public async void LoadActivities()
        { 
            var arg = await ActivityHelper.LoadActivityTimesAsync(_device.Manufacturer, _device.Model, (int)_device.SdkVersion);

            if (arg.Item4 == 1)
            {
                ProgressBarIsVisible = true;
                CalibratedOrNotText = AppResources.CalibrationNotYetText;
            }
            else if (arg.Item4 == 2)
            {
                CalibratedOrNotText = AppResources.CalibrationAlreadyText;
            }

            // Must be set before the rows are created, because CreateActivity divides by it.
            _maxTimeLeft = GetMaxTimeLeft(arg.Item1, arg.Item2, arg.Item3);
            int refLevel = SettingsHelper.GetSetting("ReferenceLevelMin", 0);

            // The rows are replaced with a new collection rather than cleared. Their order (video,
            // music, internet, reading, 2D games, 3D games, GPS) is relied on by the fixed indexes
            // in RefreshActivities.
            Activities = new System.Collections.ObjectModel.ObservableCollection<BatteryStatusXamarin.Model.Activity>();
            Activities.Add(CreateActivity(AppResources.ActivityVideo, "ic_video_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Video, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityMusic, "ic_music_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Music, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityInternet, "ic_internet_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Internet, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityReading, "ic_reading_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Reading, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityGames2d, "ic_games2d_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Games2d, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityGames3d, "ic_games3d_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.Games3d, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));
            Activities.Add(CreateActivity(AppResources.ActivityGPS, "ic_locationservices_white.png", ActivityHelper.GetActivityTimeLeft(ActivityType.GPS, arg.Item1, arg.Item2, arg.Item3, App.Battery.Level, refLevel)));

            _activitiesLoaded = true;

            // Refreshes the usage page only if one has been created.
            if (ActivitiesBatteryUsage.Instance != null)
                ActivitiesBatteryUsage.Instance.LoadActivities();

            ProgressBarIsVisible = false;
        }
        

        /// <summary>
        /// Returns the newest stored result for testName if it has a positive value and duration.
        /// Otherwise it uses calibrationResults when both numbers there are positive, and the given
        /// defaults when not. Only the stored-result branch sets Name.
        /// </summary>
        CalibrationTestItemSmall SetTestDefaultValue(List<CalibrationTestItem> acts, Dictionary<string, Tuple<long, long>> calibrationResults, string testName, int defaultValue, int defaultDuration)
        {
            // Sorting by date descending before FirstOrDefault picks the newest stored result with
            // that name.
            CalibrationTestItem videoTest = acts.OrderByDescending(d => d.Date).FirstOrDefault(s => s.Name == testName);

            CalibrationTestItemSmall test = null;
            // A stored result counts only when both its value and duration are above zero.
            // Otherwise the calibration results or the defaults are used.
            if (videoTest == null || (videoTest != null && (videoTest.Value <= 0 || videoTest.Duration <= 0)))
            {
                if (calibrationResults != null && calibrationResults.ContainsKey(testName))
                {
                    if (calibrationResults[testName].Item1 > 0 && calibrationResults[testName].Item2 > 0)
                    {
                        test = new CalibrationTestItemSmall { Value = calibrationResults[testName].Item1, Duration = calibrationResults[testName].Item2 };
                    }
                    else //ako postoji ali nema vrednost, onda mora po defaultu
                    {
                        test = new CalibrationTestItemSmall { Value = defaultValue, Duration = defaultDuration };
                    }
                }
                else // Ako ne postoji u kalibracionim rezultatima
                {
                    test = new CalibrationTestItemSmall { Value = defaultValue, Duration = defaultDuration };
                }
            }
            else // ima rezultat videa
            {
                test = new CalibrationTestItemSmall { Name = videoTest.Name, Value = videoTest.Value, Duration = videoTest.Duration };
            }

            return test;
        }

        /// <summary>
        /// Estimates seconds of use for each tested activity as level * duration / percent used and
        /// returns the largest. Video is divided by value / 1.2, which is the reading estimate.
        /// Example at level 80 with duration 1800 for all three: video value 10 gives 17280, music
        /// value 5 gives 28800, internet value 8 gives 18000, so 28800 is returned.
        /// </summary>
        int GetMaxTimeLeft(CalibrationTestItemSmall video, CalibrationTestItemSmall music, CalibrationTestItemSmall internet)
        {
            int level = App.Battery.Level;
            var videoTime = (level * video.Duration) / ((video.Value) / 1.2 /* to get time for reading */);
            var musicTime = (level * music.Duration) / music.Value;
            var internetTime = (level * internet.Duration) / internet.Value;
            return (int)Math.Max(videoTime, Math.Max(musicTime, internetTime));
        }        

        /// <summary>
        /// LeftByPercent is a bar width, not a percentage: time left * bar width / _maxTimeLeft.
        /// With 14400 s left, a 294 dp bar and a maximum of 28800, it is 147, and the longest
        /// activity fills the whole bar.
        /// </summary>
        BatteryStatusXamarin.Model.Activity CreateActivity(string name, string iconPath, TimeSpan timeLeft)
        {
            return new BatteryStatusXamarin.Model.Activity()
            {
                Name = name,
                Icon = iconPath,
                LeftByPercent = (int)(timeLeft.TotalSeconds * ActivityTimeBarWidth / _maxTimeLeft),
                TimeLeft = timeLeft
            };
        }

        /// <summary>
        /// Applies one fresh measurement, given as percent used and seconds, to the rows that
        /// derive from that test type.
        /// </summary>
        void RefreshActivities(TestType type, int value, int duration)
        {
            if (!_activitiesLoaded)
            {
                return;
            }

            int batteryLevel = App.Battery.Level;
            // All operands are int, so this is integer division. Level 70, duration 1200 and 3
            // percent used give 28000 seconds.
            var maxtimeleft = batteryLevel * duration / value;

            int refLevel = SettingsHelper.GetSetting("ReferenceLevelMin", 0);


            // Here the maximum only grows. LoadActivities is where it is recomputed from scratch.
            _maxTimeLeft = (int)Math.Max(maxtimeleft, _maxTimeLeft);

            switch (type)
            {
                case TestType.Music:
                    {
                        Activities[1] = CreateActivity(AppResources.ActivityMusic, "ic_music_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value, duration, refLevel));
                    }
                    break;
                case TestType.Video:
                    {
                        // The video result also drives reading, whose value / 1.2 means lower
                        // drain and therefore a longer time than video.
                        Activities[0] = CreateActivity(AppResources.ActivityVideo, "ic_video_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value, duration, refLevel));
                        Activities[3] = CreateActivity(AppResources.ActivityReading, "ic_reading_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, (value) / 1.2, duration, refLevel));
                    }
                    break;
                case TestType.Internet:
                    {
                        Activities[2] = CreateActivity(AppResources.ActivityInternet, "ic_internet_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value, duration, refLevel));
                        // The internet result also drives 2D games, 3D games and GPS, with drain
                        // multiplied by 2.5, 4 and 5, so those times are 2.5, 4 and 5 times
                        // shorter.
                        Activities[4] = CreateActivity(AppResources.ActivityGames2d, "ic_games2d_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value * 2.5, duration, refLevel));
                        Activities[5] = CreateActivity(AppResources.ActivityGames3d, "ic_games3d_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value * 4, duration, refLevel));
                        Activities[6] = CreateActivity(AppResources.ActivityGPS, "ic_locationservices_white.png", ActivityHelper.GetActivityTimeLeftInternal(batteryLevel, value * 5, duration, refLevel));
                    }
                    break;
            }

            // To update all times and widths on the screen
            ActivitiesBatteryUsage.Instance.LoadActivities();
        }


        double _activityTimeBarWidth = 0;
        public double ActivityTimeBarWidth
        {
            get
            {
                return _activityTimeBarWidth;
            }
            set
            {
                if (_activityTimeBarWidth == value)
                {
                    return;
                }

                _activityTimeBarWidth = value;
                RaisePropertyChanged(() => ActivityTimeBarWidth);
            }
        }

        bool _progressBarIsVisible = false;
        public bool ProgressBarIsVisible
        {
            get
            {
                return _progressBarIsVisible;
            }
            set
            {
                if (_progressBarIsVisible == value)
                {
                    return;
                }

                _progressBarIsVisible = value;
                RaisePropertyChanged(() => ProgressBarIsVisible);
            }
        }

        string _calibratedOrNotText;
        public string CalibratedOrNotText
        {
            get
            {
                return _calibratedOrNotText;
            }
            set
            {
                if (_calibratedOrNotText == value)
                {
                    return;
                }

                _calibratedOrNotText = value;
                RaisePropertyChanged(() => CalibratedOrNotText);
            }
        }

        ObservableCollection<BatteryStatusXamarin.Model.Activity> _activites = new ObservableCollection<BatteryStatusXamarin.Model.Activity>();
        public ObservableCollection<BatteryStatusXamarin.Model.Activity> Activities
        {
            get
            {
                return _activites;
            }
            set
            {
                if (_activites == value)
                {
                    return;
                }

                _activites = value;
                RaisePropertyChanged(() => Activities);
            }
        }


        RelayCommand _calibrateCmd;
        public RelayCommand CalibrateCmd
        {
            get
            {
                // Opens the calibration setup page, then recomputes the minimum level and all
                // three requirement signs for the current test selection. The internet row is
                // shown only when the internet test is selected.
                return _calibrateCmd
                ?? (_calibrateCmd = new RelayCommand(async () =>
                {
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(new CalibrateActivities());
                    SetMinimumBatteryLevel();
                    SetMinimumBatteryIndication();
                    SetPowerSourceIndication();
                    SetInternetAvailabilityIndication();

                    if (InternetTestChecked)
                        InternetConnectionIsVisible = true;
                    else
                        InternetConnectionIsVisible = false;
                        
                }));
            }
        }

        /// <summary>
        /// Counts the selected tests and requires 10 more percent per extra test, with a floor of
        /// 30. No test or one test gives 30, two give 40, three give 50.
        /// </summary>
        void SetMinimumBatteryLevel()
        {
            int dodVrednost = 0; // svaka opcija za test ima odredjenu dodatnu vrednost za pocetnu baterju s kojom mozes da se krenes testomvati 
            if (InternetTestChecked)
                dodVrednost++;
            if (VideoTestChecked)
                dodVrednost++;
            if (MusicTestChecked)
                dodVrednost++;

            _minimumBatteryLevel = 30 + ((dodVrednost - 1) * 10);
            if (_minimumBatteryLevel < 30)
                _minimumBatteryLevel = 30;

            MinimumBatteryLabel = string.Format(AppResources.CalibrationBatteryLevel, _minimumBatteryLevel, _maximumBatteryLevel);
        }

        /// <summary>
        /// Recomputed by SetMinimumBatteryLevel. It is read by the requirement sign and by the
        /// start check.
        /// </summary>
        int _minimumBatteryLevel = 30;
        /// <summary>
        /// With this upper bound, a battery at 100 percent fails the range check and a test cannot
        /// start.
        /// </summary>
        int _maximumBatteryLevel = 99;

        string _minimumBatteryLabel;
        public string MinimumBatteryLabel
        {
            get
            {
                return _minimumBatteryLabel;
            }
            set
            {
                if (_minimumBatteryLabel == value)
                {
                    return;
                }

                _minimumBatteryLabel = value;
                RaisePropertyChanged(() => MinimumBatteryLabel);
            }
        }

        string _minimumBatterySign;
        public string MinimumBatterySign
        {
            get
            {
                return _minimumBatterySign;
            }
            set
            {
                if (_minimumBatterySign == value)
                {
                    return;
                }

                _minimumBatterySign = value;
                RaisePropertyChanged(() => MinimumBatterySign);
            }
        }

        Color _minimumBatteryColor;
        public Color MinimumBatteryColor
        {
            get
            {
                return _minimumBatteryColor;
            }
            set
            {
                if (_minimumBatteryColor == value)
                {
                    return;
                }

                _minimumBatteryColor = value;
                RaisePropertyChanged(() => MinimumBatteryColor);
            }
        }

        string _unpluggedSign;
        public string UnpluggedSign
        {
            get
            {
                return _unpluggedSign;
            }
            set
            {
                if (_unpluggedSign == value)
                {
                    return;
                }

                _unpluggedSign = value;
                RaisePropertyChanged(() => UnpluggedSign);
            }
        }

        Color _unpluggedColor;
        public Color UnpluggedColor
        {
            get
            {
                return _unpluggedColor;
            }
            set
            {
                if (_unpluggedColor == value)
                {
                    return;
                }

                _unpluggedColor = value;
                RaisePropertyChanged(() => UnpluggedColor);
            }
        }

        string _internetConnectionSign;
        public string InternetConnectionSign
        {
            get
            {
                return _internetConnectionSign;
            }
            set
            {
                if (_internetConnectionSign == value)
                {
                    return;
                }

                _internetConnectionSign = value;
                RaisePropertyChanged(() => InternetConnectionSign);
            }
        }

        Color _internetConnectionColor;
        public Color InternetConnectionColor
        {
            get
            {
                return _internetConnectionColor;
            }
            set
            {
                if (_internetConnectionColor == value)
                {
                    return;
                }

                _internetConnectionColor = value;
                RaisePropertyChanged(() => InternetConnectionColor);
            }
        }

        bool _internetConnectionIsVisible;
        public bool InternetConnectionIsVisible
        {
            get
            {
                return _internetConnectionIsVisible;
            }
            set
            {
                if (_internetConnectionIsVisible == value)
                {
                    return;
                }

                _internetConnectionIsVisible = value;
                RaisePropertyChanged(() => InternetConnectionIsVisible);
            }
        }

        /// <summary>
        /// Changing any test selection recomputes the required minimum level and its sign.
        /// </summary>
        bool _videoTestChecked = true;
        public bool VideoTestChecked
        {
            get
            {
                return _videoTestChecked;
            }
            set
            {
                if (_videoTestChecked == value)
                {
                    return;
                }

                _videoTestChecked = value;
                RaisePropertyChanged(() => VideoTestChecked);

                SetMinimumBatteryLevel();
                SetMinimumBatteryIndication();
            }
        }

        bool _musicTestChecked = true;
        public bool MusicTestChecked
        {
            get
            {
                return _musicTestChecked;
            }
            set
            {
                if (_musicTestChecked == value)
                {
                    return;
                }
                
                _musicTestChecked = value;
                RaisePropertyChanged(() => MusicTestChecked);

                SetMinimumBatteryLevel();
                SetMinimumBatteryIndication();
            }
        }

        bool _internetTestChecked = true;
        public bool InternetTestChecked
        {
            get
            {
                return _internetTestChecked;
            }
            set
            {
                if (_internetTestChecked == value)
                {
                    return;
                }

                // The internet connection requirement row is shown only while the internet test is
                // selected.
                if (value == true)
                    InternetConnectionIsVisible = true;
                else
                    InternetConnectionIsVisible = false;
                
                _internetTestChecked = value;
                RaisePropertyChanged(() => InternetTestChecked);

                SetMinimumBatteryLevel();
                SetMinimumBatteryIndication();
            }
        }

        
        RelayCommand _startCalibrationTests;
        public RelayCommand StartCalibrationTests
        {
            get
            {
                return _startCalibrationTests
                ?? (_startCalibrationTests = new RelayCommand(async () =>
                {
                    // The checks run in order and stop at the first failure. The alert is not
                    // awaited, so the command returns right away.
                    if(App.Battery.Level < _minimumBatteryLevel)
                    {
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationReqTooLow, AppResources.Ok);
                        return;
                    }
                    if(App.Battery.Level > _maximumBatteryLevel)
                    {
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationReqTooHigh, AppResources.Ok);
                        return;
                    }
                    if(App.Battery.PowerSource != PowerSource.Battery)
                    {
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationReqUnplug, AppResources.Ok);
                        return;
                    }
                    if(InternetTestChecked && !_connectivity.Connected)
                    {
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationReqInternet, AppResources.Ok);
                        return;
                    }

                    // The queue is rebuilt on each start. If the mobile data prompt is declined,
                    // the command returns before any test starts.
                    _testList = new List<TestType>();

                    if(InternetTestChecked)
                    {
                        // Only on mobile data without Wi-Fi does the user have to confirm before
                        // the internet test is queued.
                        if(!_connectivity.IsWifiConnected() && _connectivity.IsMobileConnected())
                        {
                            var choice = await App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationInternetWarning, AppResources.Ok, AppResources.cancelLoweCase);
                            if (!choice)
                            {
                                return;
                            }
                        }
                        _testList.Add(TestType.Internet);
                    }
                    if(VideoTestChecked)
                        _testList.Add(TestType.Video);
                    if(MusicTestChecked)
                        _testList.Add(TestType.Music);

                    if (_testList.Count == 0)
                    {
                        App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationSelectAtLeastOne, AppResources.Ok);
                        return;
                    }

                    // The all-tests countdown is shown only when more than one test is queued.
                    if (_testList.Count <= 1)
                    {
                        AllTimeLeftIsVisible = false;
                    }
                    else
                    {
                        AllTimeLeftIsVisible = true;
                    }

                    // Total time is one test's length times the count, so two tests give 01:00:00.
                    _testsAllTimeLeft = TimeSpan.FromMinutes(_oneTestTime * _testList.Count);

                    TimeLeftToEndOfAllTests = _testsAllTimeLeft.ToString(@"hh\:mm\:ss");
                    TestName = "";
                    // The test page is pushed before NextTest, so the first test's content is set
                    // on the page that is already showing.
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(new CalibrationTests());
                    NextTest();
                }));
            }
        }


        /// <summary>
        /// Hosts the running test's view: a VideoView for video and music, a CustomWebView for
        /// internet, and null after cancellation.
        /// </summary>
        View _testContent;
        public View TestContent
        {
            get
            {
                return _testContent;
            }
            set
            {
                if (_testContent == value)
                {
                    return;
                }

                _testContent = value;
                RaisePropertyChanged(() => TestContent);
            }
        }

        string _testName;
        public string TestName
        {
            get
            {
                return _testName;
            }
            set
            {
                if (_testName == value)
                {
                    return;
                }

                _testName = value;
                RaisePropertyChanged(() => TestName);
            }
        }

        string _timeLeftToEndOfTest;
        public string TimeLeftToEndOfTest
        {
            get
            {
                return _timeLeftToEndOfTest;
            }
            set
            {
                if (_timeLeftToEndOfTest == value)
                {
                    return;
                }

                _timeLeftToEndOfTest = value;
                RaisePropertyChanged(() => TimeLeftToEndOfTest);
            }
        }

        string _timeLeftToEndOfAllTests;
        public string TimeLeftToEndOfAllTests
        {
            get
            {
                return _timeLeftToEndOfAllTests;
            }
            set
            {
                if (_timeLeftToEndOfAllTests == value)
                {
                    return;
                }

                _timeLeftToEndOfAllTests = value;
                RaisePropertyChanged(() => TimeLeftToEndOfAllTests);
            }
        }

        /// <summary>
        /// Countdown for the current test. The value below it is the countdown for all queued tests
        /// together.
        /// </summary>
        TimeSpan _testTimeLeft;

        TimeSpan _testsAllTimeLeft;

        bool _allTimeLeftIsVisible;
        public bool AllTimeLeftIsVisible
        {
            get
            {
                return _allTimeLeftIsVisible;
            }
            set
            {
                if (_allTimeLeftIsVisible == value)
                {
                    return;
                }

                _allTimeLeftIsVisible = value;
                RaisePropertyChanged(() => AllTimeLeftIsVisible);
            }
        }

        int _batteryUsed;
        /// <summary>
        /// Percent dropped since the baseline in _batteryStart. It stays 0 until a second level
        /// change has been seen.
        /// </summary>
        public int BatteryUsed
        {
            get
            {
                return _batteryUsed;
            }
            set
            {
                if (_batteryUsed == value)
                {
                    return;
                }

                _batteryUsed = value;
                RaisePropertyChanged(() => BatteryUsed);
            }
        }


        /// <summary>
        /// Returns false instead of throwing if the navigation stack cannot be read. The page check
        /// compares type names, as in the charger handler.
        /// </summary>
        public bool IsTestPageOpened()
        {
            try
            {
                return App.Locator.Main.MainPage.Navigation.ModalStack.Count > 0 && App.Locator.Main.MainPage.Navigation.ModalStack.Last().GetType().Name == MenuType.CalibrationTests.ToString();
            }
            catch
            {}
            return false;
        }

        /// <summary>
        /// Cancels and closes the test page only after the user confirms. Declining leaves the test
        /// running.
        /// </summary>
        public async void CancelTestOnBackPress()
        {
            var choice = await App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CancelTests, AppResources.Ok, AppResources.cancelLoweCase);
            if (choice)
                {
                    CancelTestInternal();
                    await App.Locator.Main.MainPage.Navigation.PopModalAsync();
                }
        }

        /// <summary>
        /// Stops the running test without saving. TestTimer and InternetTimer each exit at their
        /// next loop check, and the screen is allowed to sleep again.
        /// </summary>
        public void CancelTestInternal()
        {
            _testStarted = false;
            _device.KeepAwake(false);

            switch (_currentTest)
            {
                // Music and video both play in a VideoView, so they are stopped the same way.
                case TestType.Music:
                case TestType.Video:
                    {
                        ((VideoView)TestContent).Stop();
                    }
                    break;
                case TestType.Internet:
                    {
                        // InternetTimer may still call ChangeWebsite once after its delay, when
                        // TestContent is already null or another view. The catch blocks in
                        // ChangeWebsite swallow the exceptions this causes.
                        _internetTimerStarted = false;
                    }
                    break;
            }

            TestContent = null;
        }

        /// <summary>
        /// async void loop that ticks about once a second while _testStarted is set. At the end of
        /// a test it cancels the content, saves the result and, after leaving the loop, starts the
        /// next test. A user cancel leaves time on the clock, so no next test starts.
        /// </summary>
        private async void TestTimer()
        {
            while (_testStarted)
            {
                await Task.Delay(1000);

                var currentTime = DateTime.Now;

                _testTimeLeft = _testTimeLeft.Subtract(currentTime.Subtract(_testLastTime));
                _testsAllTimeLeft = _testsAllTimeLeft.Subtract(currentTime.Subtract(_testLastTime));

                int current = App.Battery.Level;

                int diff = _batteryStart - current;

                if (diff != BatteryUsed)
                    {
                        // The first change only moves the baseline, so measurement starts on a
                        // percent boundary. Example: the level goes from 80 to 79 at 95 s, so the
                        // baseline becomes 79 and _measureStart 95. A drop to 78 at 700.4 s then
                        // gives BatteryUsed 1 and a duration of 605.
                        if (_realDuration == -1)
                        {
                            _batteryStart = current;
                            _realDuration = 0;
                            _measureStart = _oneTestTime * 60.0 - _testTimeLeft.TotalSeconds;
                        }
                        else
                        {
                            BatteryUsed = diff;
                            // The seconds since the first level change are rounded to the nearest
                            // whole second, so 612.6 becomes 613. The value is captured at each
                            // drop, so the saved duration ends at the last full percent used, not
                            // at the end of the test.
                            var nekiDeljenik = _oneTestTime * 60.0 - _testTimeLeft.TotalSeconds - _measureStart;
                            if (nekiDeljenik - (int)nekiDeljenik < 0.5)
                                _realDuration = (int)nekiDeljenik;
                            else
                                _realDuration = (int)nekiDeljenik + 1;
                        }
                }

                // CancelTestInternal clears _testStarted, so this is the last iteration. The
                // zeroed time left also lets the check after the loop start the next test.
                if (_testTimeLeft <= TimeSpan.Zero)
                {
                    _testTimeLeft = TimeSpan.Zero;
                    CancelTestInternal();
                    SaveTestResults();
                }

                TimeLeftToEndOfTest = _testTimeLeft.ToString(@"mm\:ss");
                TimeLeftToEndOfAllTests = _testsAllTimeLeft.ToString(@"hh\:mm\:ss");

                _testLastTime = DateTime.Now;
            }
            if (_testTimeLeft <= TimeSpan.Zero)
            {
                NextTest();
            }
        }


        /// <summary>
        /// Resets all per-test measurement state before the content starts, with _realDuration -1
        /// marking that no level change has been seen yet. Video and internet keep the screen
        /// awake, music does not. _testStarted must be true before TestTimer runs, or its loop
        /// exits at once.
        /// </summary>
        private void StartTest(TestType testName)
        {
            _currentTest = testName;

            _testLastTime = DateTime.Now;
            _testTimeLeft = TimeSpan.FromMinutes(_oneTestTime);
            TimeLeftToEndOfTest = _testTimeLeft.ToString(@"mm\:ss");
            BatteryUsed = 0;
            _batteryStart = App.Battery.Level;
            _realDuration = -1;

            switch (testName)
            {
                case TestType.Video:
                    {
                        TestName = AppResources.CalibrationTestVideo;
                        _device.KeepAwake(true);
                        CreateMediaElement("video1.mp4");
                    }
                    break;
                case TestType.Music:
                    {
                        TestName = AppResources.CalibrationTestMusic;
                        CreateMediaElement("music1.mp3");
                    }
                    break;
                case TestType.Internet:
                    {
                        TestName = AppResources.CalibrationTestInternet;
                        _device.KeepAwake(true);
                        InternetTest();
                    }
                    break;
            }
            _testStarted = true;

            TestTimer();
        }

        /// <summary>
        /// With an empty queue, the finished results are loaded, the test page is replaced by the
        /// results page, and the status text changes only if video, music and internet results all
        /// exist. Those names are compared after localization, as LoadFinishedTests produces them.
        /// </summary>
        private async void NextTest()
        {
            if (_testList.Count == 0)
            {
                LoadFinishedTests();
                if (FinishedTests.Where(x => x.Name == AppResources.ActivityVideo).Count() > 0)
                    if (FinishedTests.Where(x => x.Name == AppResources.ActivityMusic).Count() > 0)
                        if (FinishedTests.Where(x => x.Name == AppResources.ActivityInternet).Count() > 0)
                            CalibratedOrNotText = AppResources.CalibrationAlreadyText;
                await App.Locator.Main.MainPage.Navigation.PopModalAsync();
                await App.Locator.Main.MainPage.Navigation.PushModalAsync(new CalibrationResults());

                return;
            }
            // StartTest reads the test before RemoveAt drops it from the front of the queue.
            StartTest(_testList.First());
            _testList.RemoveAt(0);
        }

        /// <summary>
        /// Saves only when a drop was measured after the first level change. A test whose level
        /// changed at most once stores nothing.
        /// </summary>
        private async void SaveTestResults()
        {
            if (_realDuration <= 0 || BatteryUsed <= 0)
                return;

            // To local database
            DbHelper.SetCalibrationTest(_currentTest.ToString(), BatteryUsed, _realDuration);
            // Rows are refreshed from the local measurement before the upload, so the screen
            // updates even when the service call fails.
            RefreshActivities(_currentTest, BatteryUsed, _realDuration);

            try
            {
                // Every local result not yet shared is sent together as parallel arrays, including
                // ones left over from earlier failed uploads.
                _testsToShare = DbHelper.GetCalibrationTestsNotShared();
                if (_testsToShare.Count() > 0)
                {
                    // To WCF Service
                    await BatteryStatusWcf.AddCalibrationResultAsync(_device.Manufacturer, _device.Model, (int)_device.SdkVersion,
                             _testsToShare.Select(s => s.Name).ToArray(), _testsToShare.Select(s => s.Value).ToArray(), _testsToShare.Select(s => s.Duration).ToArray(), _testsToShare.Select(s => s.Date).ToArray());

                    // Results are marked shared only after the upload returns. An exception skips
                    // this, so they are sent again on the next save.
                    DbHelper.SetCalibrationTestAsShared(_testsToShare);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The same VideoView plays both the video file and the music file, and fills the test
        /// area.
        /// </summary>
        private void CreateMediaElement(string path)
        {
            VideoView video = new VideoView();
            video.FileSource = path;
            video.VerticalOptions = LayoutOptions.FillAndExpand;
            video.HorizontalOptions = LayoutOptions.FillAndExpand;

            TestContent = video;
        }

        /// <summary>
        /// Opens a random page with a random query, resets the scroll count and starts the
        /// three-second browsing loop.
        /// </summary>
        private void InternetTest()
        {
            CustomWebView webView = new CustomWebView();
            webView.Url = String.Format(_pagesForTesting[_rand.Next(_pagesForTesting.Length)], _queriesForTesting[_rand.Next(_queriesForTesting.Length)]);

            TestContent = webView;
            _numberOfScrolls = 0;

            _internetTimerStarted = true;
            InternetTimer();
        }

        private async void InternetTimer()
        {
            while (_internetTimerStarted)
            {
                await Task.Delay(3000);
                ChangeWebsite();
            }
        }

        private void ChangeWebsite()
        {
            try
            {
                // Navigates with a 1 in 5 chance, or when three scrolls have happened in a row.
                // Otherwise it scrolls by a random amount from 30 to 199, since the upper bound of
                // Next is exclusive.
                if (_rand.Next(5) == 0 || _numberOfScrolls >= 3)
                {
                    _numberOfScrolls = 0;
                    var link = String.Format(_pagesForTesting[_rand.Next(_pagesForTesting.Length)], _queriesForTesting[_rand.Next(_queriesForTesting.Length)]);
                    ((WebView)TestContent).Source = link;
                }
                else
                {
                    try
                    {
                        ((CustomWebView)TestContent).ScrollBy(_rand.Next(30, 200));
                    }
                    catch { }

                    _numberOfScrolls++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Scrolls since the last navigation. ChangeWebsite forces a new page when it reaches 3.
        /// </summary>
        int _numberOfScrolls;

        List<CalibrationTestItem> _testsToShare;

        ObservableCollection<CalibrationTestItem> _finishedTests = new ObservableCollection<CalibrationTestItem>();
        public ObservableCollection<CalibrationTestItem> FinishedTests
        {
            get
            {
                return _finishedTests;
            }
            set
            {
                if (_finishedTests == value)
                {
                    return;
                }

                _finishedTests = value;
                RaisePropertyChanged(() => FinishedTests);
            }
        }

        double _finishedTestsHeaderHeight;
        public double FinishedTestsHeaderHeight
        {
            get
            {
                return _finishedTestsHeaderHeight;
            }
            set
            {
                if (_finishedTestsHeaderHeight == value)
                {
                    return;
                }

                _finishedTestsHeaderHeight = value;
                RaisePropertyChanged(() => FinishedTestsHeaderHeight);
            }
        }


        /// <summary>
        /// Drops entries whose names end in "Tmp", assigns an icon from the raw name, and then
        /// replaces the name with the resource "Activity" + name, so "Video" becomes the
        /// ActivityVideo text. The catch keeps the raw name if a lookup throws.
        /// </summary>
        private void LoadFinishedTests()
        {
            List<CalibrationTestItem> finished = DbHelper.GetCalibrationTests();

            finished = finished.Where(x => !x.Name.EndsWith("Tmp")).ToList(); // sklanjam rezultate koji su dodati kod prve instalacije 

            foreach (var test in finished)
            {
                try
                {
                    if (test.Name == "Internet")
                    {
                        test.Icon = "ic_internet_white.png";
                    }
                    else if (test.Name == "Video")
                    {
                        test.Icon = "ic_video_white.png";
                    }
                    else if (test.Name == "Music")
                    {
                        test.Icon = "ic_music_white.png";
                    }
                    test.Name = AppResources.ResourceManager.GetString("Activity" + test.Name); // localize label
                }
                catch { }
            }
            FinishedTests = new ObservableCollection<CalibrationTestItem>(finished.Where(x => !x.Name.EndsWith("Tmp")).ToList());
        }


        RelayCommand _showFinishedTests;
        public RelayCommand ShowFinishedTests
        {
            get
            {
                return _showFinishedTests
                ?? (_showFinishedTests = new RelayCommand(async () =>
                {
                    // Reloads from the database each time, so the results page reflects saves and
                    // deletions.
                    LoadFinishedTests();
                    await App.Locator.Main.MainPage.Navigation.PushModalAsync(new CalibrationResults());
                }));
            }
        }

        RelayCommand<CalibrationTestItem> _deleteResult;

        public RelayCommand<CalibrationTestItem> DeleteResult
        {
            get
            {
                return _deleteResult
                ?? (_deleteResult = new RelayCommand<CalibrationTestItem>(async (CalibrationTestItem p) =>
                {
                    var choice = await App.Locator.NavigationBar.PageSelection.DisplayAlert("", AppResources.CalibrationResultConfirmation, AppResources.Ok, AppResources.cancelLoweCase);
                    if (choice)
                    {
                        // The index is taken before removal because
                        // CalibrationResults.Instance.RemoveItemAt removes the same position. An
                        // index of -1 means the item is not in the list, and nothing is deleted.
                        int index = FinishedTests.IndexOf(p);
                        if (index != -1)
                        {
                            DbHelper.DeleteCalibrationTest(p.Id);
                            FinishedTests.Remove(p);

                            CalibrationResults.Instance.RemoveItemAt(index);
                        }
                    }
                }));
            }
        }
    }
}
