/*
 * Builds the main screen's view model: the battery percentage, fill colour, time-left and rate
 * texts, and the tiles of quick setting shortcuts. The constructor starts an unawaited refresh
 * that prunes and loads the log, computes the stats on a worker thread and draws the main chart;
 * when that refresh finishes it sets a flag that SplashScreen polls. Later refreshes come through
 * OnLogUpdated and also reload the battery image and whichever statistics, charts or log page is
 * selected. Shortcut tiles are built by CreateShortcutsShort or CreateShortcuts, and
 * SetShortcutState turns each setting value into the tile's colour, icon and extra text. Promotion
 * checks can switch the app to the full version and hide ads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Shared.Model;
using Shared.Services;
using Shared.Helpers;
using Shared.Resources;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages;
using BatteryStatusXamarin.Ads;

namespace BatteryStatusXamarin.ViewModel
{
    public partial class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Set to true on construction and never changed within this class.
        /// </summary>
        public bool OnResumeFirstTime;

        /// <summary>
        /// Set at the end of the first RefreshStatsAndBattery run. SplashScreen waits on it.
        /// </summary>
        bool _initialized;
        public MainViewModel()
        {
            OnResumeFirstTime = true;
            _initialized = false;
            // Init is async void, so construction returns before the refresh and the mode
            // rescheduling have finished.
            Init();
        }

        /// <summary>
        /// Polls every 10 ms until the startup refresh has set _initialized. It has no timeout.
        /// </summary>
        public async Task SplashScreen()
        {
            while (!_initialized)
            {
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Event handler for log updates. It runs the non-startup refresh, which also redraws the
        /// battery image and the selected page.
        /// </summary>
        public void OnLogUpdated(object sender, EventArgs e)
        {            
            RefreshStatsAndBattery(false);
        }

        /// <summary>
        /// Startup sequence: a full refresh, then a 250 ms pause, then rescheduling of
        /// time-dependent modes when that setting is on. The refresh is not awaited, so the pause
        /// is the only gap between the two steps.
        /// </summary>
        private async void Init()
        {
            RefreshStatsAndBattery(true);
            await Task.Delay(250);

            if (DbHelper.GetSetting("TimeDependantModes", false))
            {
                // Modes are loaded only when the list is null or empty, so an already loaded list
                // is reused for rescheduling.
                if (App.Locator.CustomModes.CustomModeList == null || App.Locator.CustomModes.CustomModeList.Count == 0)
                {
                    App.Locator.CustomModes.LoadModes();
                }
                ScheduledModesHelper.RescheduleAllModes(DbHelper.Connection, App.Locator.CustomModes.CustomModeList, DependencyService.Get<IAppInfo>(), DependencyService.Get<ISettingsService>());
            }
        }

        ContentPage _mainPage;
        public ContentPage MainPage
        {
            get
            {
                return _mainPage;
            }
            set
            {
                if (_mainPage == value)
                    return;

                _mainPage = value;
                RaisePropertyChanged(() => MainPage);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. On startup, old log data is deleted before the
        /// whole log is loaded, and both finish before the stats are computed from it. Later calls
        /// skip the log steps. They refresh the battery image and then reload the page that matches
        /// the selected navigation item; other pages get nothing extra.
        /// </summary>
        public async void RefreshStatsAndBattery(bool startup)
        {
            if (startup)
            {
                await LogHelper.DeleteOldData();
                await LogHelper.LoadWholeLog();
            }

            await LoadMainBatteryStats(startup);
            await App.Locator.MainChart.CalculateChartOnMainPage();

            if (!startup)
            {
                ReloadBatteryImage();

                if (App.Locator.NavigationBar.SelectedPageItem.MenuType == MenuType.Statistics)
                {
                    App.Locator.Stats.LoadStats();
                }
                else if (App.Locator.NavigationBar.SelectedPageItem.MenuType == MenuType.Charts)
                {
                    App.Locator.Charts.LoadAllCharts();
                }
                else if (App.Locator.NavigationBar.SelectedPageItem.MenuType == MenuType.Log)
                {
                    App.Locator.MainChart.CalculateChart();
                }
            }

            // Set after every run, startup or not. It is also set when LoadMainBatteryStats
            // returned at once because an earlier run was still busy.
            _initialized = true;
        }

        /// <summary>
        /// Maps the level to a fill colour with strict "greater than" checks against the stored
        /// thresholds (defaults 70 and 35). With the defaults, 71 is green, 70 and 36 are orange,
        /// and 35 is red.
        /// </summary>
        public void ReloadBatteryImage(bool force = false)
        {
            int level = App.Battery.Level;

            StatsPercentLeft = level + "%";
            if (level > SettingsHelper.GetSetting("BatteryLevelThresholdHigh", 70))
            {
                BatteryFillColor = GlobalConstants.GreenColor;
            }
            else if (level > SettingsHelper.GetSetting("BatteryLevelThresholdMedium", 35))
            {
                BatteryFillColor = GlobalConstants.OrangeColor;
            }
            else
            {
                BatteryFillColor = GlobalConstants.RedColor;
            }

            // The Percent setter ignores equal values. Setting -1 first makes the next assignment
            // raise a change notification even when the level has not moved.
            if (force)
            {
                Percent = -1;
            }

            Percent = level;
        }

        /// <summary>
        /// Colour shown until ReloadBatteryImage first runs.
        /// </summary>
        Color _batteryFillColor = Color.FromHex("cccccc");
        public Color BatteryFillColor
        {
            get { return _batteryFillColor; }
            set
            {
                if (_batteryFillColor == value)
                    return;

                _batteryFillColor = value;
                RaisePropertyChanged(() => BatteryFillColor);
            }
        }

        int _percent;
        public int Percent
        {
            get { return _percent; }
            set
            {
                if (_percent == value)
                    return;

                _percent = value;
                RaisePropertyChanged(() => Percent);
            }
        }

        /// <summary>
        /// Guards against overlapping runs. A call made while another is running returns at once
        /// without recomputing.
        /// </summary>
        bool _mainBatteryStatsInProgress = false;
        /// <summary>
        /// All property writes happen inside Task.Run, so change notifications are raised from a
        /// worker thread. The flag is cleared only at the end of that block.
        /// </summary>
        public async Task LoadMainBatteryStats(bool startup)
        {
            if (_mainBatteryStatsInProgress)
            {
                return;
            }

            _mainBatteryStatsInProgress = true;

            await Task.Run(() =>
            {
                //Battery info
                StatsPercentLeft = App.Battery.Level + "%";
                // The bound text is cleared first. The computed value goes into a local variable
                // and is published once at the end.
                StatsTimeLeft = "";
                string statsTimeLeft = "";

                int timeLeftFormat = SettingsHelper.GetSetting("TimeLeftFormatSelectedIndex", 0);

                bool showChargingMarkers = SettingsHelper.GetSetting("ShowChargingMarkers", false);
                // Reset on every run, so the markers show only while not on battery and the
                // ShowChargingMarkers setting is on.
                ChargingMarkersAreVisible = false;

                if (App.Battery.PowerSource == PowerSource.Battery)
                {
                    //time left
                    bool averageRate = (SettingsHelper.GetSetting("TimeLeftDataSourceSelectedIndex", 0) == 1);

                    int referenceLevelMin = SettingsHelper.GetSetting("ReferenceLevelMin", 0);
                    // A reference level of 0 uses the plain label. Any other value is formatted
                    // into the label text, and format index 0 picks the first wording in each
                    // pair.
                    if (referenceLevelMin == 0)
                    {
                        StatsTimeLeftLabel = timeLeftFormat == 0 ? AppResources.StatsTimeLeft : AppResources.TimeLeftLabel2;
                    }
                    else
                    {
                        StatsTimeLeftLabel = string.Format(timeLeftFormat == 0 ? AppResources.TimeLeftRefMin : AppResources.TimeLeftDateTimeRefMin, referenceLevelMin);
                    }

                    statsTimeLeft = StatsHelper.RemainingTimeString(App.Battery, averageRate, timeLeftFormat, referenceLevelMin);
                    CurrentRateLabel = averageRate ? AppResources.StatsAverageDischargingRate : AppResources.StatsCurrentDischargingRate;

                    // Zero or negative discharging rates are shown as not available. Otherwise the
                    // rate is rounded to one decimal, e.g. 4.26 becomes "4.3% " followed by the
                    // per-hour text.
                    if (StatsHelper.CurrentDischargingRate <= 0)
                    {
                        CurrentRate = AppResources.NotAvailableShort;
                    }
                    else
                    {
                        CurrentRate = string.Format("{0}% {1}", Math.Round(StatsHelper.CurrentDischargingRate, 1), AppResources.StatsChargingRatePerHour);
                    }
                }
                else
                {
                    //time to full charge
                    int referenceLevelMax = SettingsHelper.GetSetting("ReferenceLevelMax", 100);

                    string timeLeftLabel = "";
                    if (referenceLevelMax == 100)
                    {
                        timeLeftLabel = timeLeftFormat == 0 ? AppResources.StatsTimeToFullCharge : AppResources.TimeLeftFullAt;
                    }
                    else
                    {
                        timeLeftLabel = string.Format(timeLeftFormat == 0 ? AppResources.StatsTimeToFullChargeRefLevel : AppResources.TimeLeftFullAtRefLevel, referenceLevelMax);
                    }

                    statsTimeLeft = StatsHelper.TimeToFullCharge(startup, App.Battery, timeLeftFormat, referenceLevelMax);
                    // At 100 % while not charging, the trickle-charging note goes before a
                    // trailing colon. For example, "Full in:" becomes "Full in (note):". An empty
                    // time is replaced with the few-minutes text.
                    if (App.Battery.Level == 100 && App.Battery.ChargingState != ChargingState.Charging)
                    {
                        int pos = timeLeftLabel.EndsWith(AppResources.Colon) ? timeLeftLabel.Length - 1 : timeLeftLabel.Length;
                        string msg = string.Format(" ({0})", AppResources.TrickleCharging);
                        timeLeftLabel = timeLeftLabel.Insert(pos, msg);
                        if (string.IsNullOrEmpty(statsTimeLeft))
                        {
                            statsTimeLeft = AppResources.FewMinutes;
                        }
                    }
                    StatsTimeLeftLabel = timeLeftLabel;

                    CurrentRateLabel = AppResources.StatsCurrentChargingRate;
                    // A charging rate of exactly -100 is shown as not available. Any other value,
                    // including 0, is formatted as a rate.
                    if (StatsHelper.CurrentChargingRate == -100)
                    {
                        CurrentRate = AppResources.NotAvailableShort;
                    }
                    else
                    {
                        CurrentRate = string.Format("{0}% {1}", Math.Round(StatsHelper.CurrentChargingRate, 1), AppResources.StatsChargingRatePerHour);
                    }

                    if (showChargingMarkers)
                    {
                        ChargingMarkersAreVisible = true;
                    }
                }

                StatsTimeLeft = statsTimeLeft;
                // Computed on every run, whatever the power source.
                StatsTimeSinceLastCharge = StatsHelper.GetTimeSinceLastCharge(App.Battery);
                _mainBatteryStatsInProgress = false;
            });
        }

        string _statsPercentLeft = null;
        public string StatsPercentLeft
        {
            get { return _statsPercentLeft; }
            set
            {
                if (_statsPercentLeft == value)
                    return;

                _statsPercentLeft = value;
                RaisePropertyChanged(() => StatsPercentLeft);
            }
        }

        string _statsTimeLeft = null;
        public string StatsTimeLeft
        {
            get { return _statsTimeLeft; }
            set
            {
                if (_statsTimeLeft == value)
                    return;

                _statsTimeLeft = value;
                RaisePropertyChanged(() => StatsTimeLeft);
            }
        }

        string _statsTimeLeftLabel = null;
        public string StatsTimeLeftLabel
        {
            get { return _statsTimeLeftLabel; }
            set
            {
                if (_statsTimeLeftLabel == value)
                    return;

                _statsTimeLeftLabel = value;
                RaisePropertyChanged(() => StatsTimeLeftLabel);
            }
        }

        string _statsTimeSinceLastCharge = null;
        public string StatsTimeSinceLastCharge
        {
            get { return _statsTimeSinceLastCharge; }
            set
            {
                if (_statsTimeSinceLastCharge == value)
                    return;

                _statsTimeSinceLastCharge = value;
                RaisePropertyChanged(() => StatsTimeSinceLastCharge);
            }
        }

        string _currentRateLabel = null;
        public string CurrentRateLabel
        {
            get { return _currentRateLabel; }
            set
            {
                if (_currentRateLabel == value)
                    return;

                _currentRateLabel = value;
                RaisePropertyChanged(() => CurrentRateLabel);
            }
        }

        string _currentRate = null;
        public string CurrentRate
        {
            get { return _currentRate; }
            set
            {
                if (_currentRate == value)
                    return;

                _currentRate = value;
                RaisePropertyChanged(() => CurrentRate);
            }
        }

        RelayCommand<SettingShortcut> _shortcutCmd;
        public RelayCommand<SettingShortcut> ShortcutCmd
        {
            get
            {
                // Built lazily on first access, and the same instance is returned afterwards.
                return _shortcutCmd ?? (_shortcutCmd = new RelayCommand<SettingShortcut>(async (id) =>
                {
                    try
                    {
                        DependencyService.Get<IAnalyticsManager>().SetEvent("SettingShortcut", "SettingShortcut Tap", id.ToString());

                        // Mode shortcuts (the current mode and Mode1 to Mode10) only open their
                        // setting and never change a tile state here.
                        if (id == SettingShortcut.ModeCurrent || id == SettingShortcut.Mode1 || id == SettingShortcut.Mode2 || 
							id == SettingShortcut.Mode3 || id == SettingShortcut.Mode4 || id == SettingShortcut.Mode5 || 
							id == SettingShortcut.Mode6 || id == SettingShortcut.Mode7 || id == SettingShortcut.Mode8 || 
							id == SettingShortcut.Mode9 || id == SettingShortcut.Mode10)
                        {
                            DependencyService.Get<ISettingsService>().OpenSetting(id);
                            return;
                        }

                        bool goAhead = true;
                        if (id == SettingShortcut.Flashlight)
                        {
                            // MainPage must hold a Pages.MainPage for these casts. The flashlight
                            // goes ahead only if the camera permission check returns true.
                            goAhead = await ((Pages.MainPage)MainPage).CheckCameraPermission();
                        }
                        else if (id == SettingShortcut.Brightness || id == SettingShortcut.AutoRotate || id == SettingShortcut.SleepTimeout)
                        {
                            // Without write-settings permission, the dialog is awaited and the
                            // permission activity is started. The command then ends without
                            // changing the setting.
                            bool validPermission = DependencyService.Get<ISettingsService>().CanWriteSettings();
                            if (validPermission == false)
                            {
                                await ((Pages.MainPage)MainPage).DisplaySettingsPermissionDialog();
                                DependencyService.Get<ISettingsService>().StartSettingsPermissionActivity();
                                return;
                            }
                        }

                        if (goAhead)
                        {
                            int result = DependencyService.Get<ISettingsService>().SetSetting(id);
                            // A result of -100 falls back to opening the setting screen instead of
                            // updating a tile.
                            if (result == -100)
                            {
                                DependencyService.Get<ISettingsService>().OpenSetting(id);
                            }
                            else if (id == SettingShortcut.Reminders || id == SettingShortcut.Flashlight)
                            {
                                Shortcut shortcut = ShortcutsList.FirstOrDefault(x => x.Id == id);
                                if (shortcut != null)
                                {
                                    SetShortcutState(ShortcutsList.IndexOf(shortcut), result);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        RelayCommand _showShortcutsFullPanelCmd;
        public RelayCommand ShowShortcutsFullPanelCmd
        {
            get
            {
                // Shows the full panel and re-reads the state of every tile in one batch query
                // before logging the event.
                return _showShortcutsFullPanelCmd ?? (_showShortcutsFullPanelCmd = new RelayCommand(() =>
                {
                    ShortcutsFullPanelIsVisible = true;
                    RefreshAllShortcuts();
                    DependencyService.Get<IAnalyticsManager>().SetEvent("SettingShortcut", "SettingShortcut Open", "Full Panel");
                }));
            }
        }

        RelayCommand _hideShortcutsFullPanelCmd;
        public RelayCommand HideShortcutsFullPanelCmd
        {
            get
            {
                return _hideShortcutsFullPanelCmd ?? (_hideShortcutsFullPanelCmd = new RelayCommand(() =>
                {
                    ShortcutsFullPanelIsVisible = false;
                    DependencyService.Get<IAnalyticsManager>().SetEvent("SettingShortcut", "SettingShortcut Close", "Full Panel");
                }));
            }
        }

        bool _shortcutsFullPanelIsVisible;
        public bool ShortcutsFullPanelIsVisible
        {
            get
            {
                return _shortcutsFullPanelIsVisible;
            }
            set
            {
                if (_shortcutsFullPanelIsVisible == value)
                    return;

                _shortcutsFullPanelIsVisible = value;
                RaisePropertyChanged(() => ShortcutsFullPanelIsVisible);
            }
        }

        /// <summary>
        /// The setter raises a change only when a different list instance is assigned. Adding to or
        /// changing items in the existing list raises nothing here.
        /// </summary>
        List<Shortcut> _shortcutsList = new List<Shortcut>();
        public List<Shortcut> ShortcutsList
        {
            get { return _shortcutsList; }
            set
            {
                if (_shortcutsList == value)
                    return;

                _shortcutsList = value;
                RaisePropertyChanged(() => ShortcutsList);
            }
        }

        /// <summary>
        /// Builds the preview row only when the list is null or empty, so repeated calls keep the
        /// existing tiles. Small phones get 3 tiles, other phones 4, and other devices 6.
        /// </summary>
        public async Task CreateShortcutsShort()
        {
            await Task.Run(() =>
            {
                if (ShortcutsList == null || ShortcutsList.Count == 0)
                {
                    // Replacing the list notifies once, while it is still empty. The tiles added
                    // below go into that same instance without further list notifications.
                    ShortcutsList = new List<Shortcut>();
                    ISettingsService settingsService = DependencyService.Get<ISettingsService>();

                    int shortcutsOnPanel = 6;

                    if (DeviceHelper.IsPhone())
                    {
                        if (DeviceHelper.IsSmallSceen())
                        {
                            shortcutsOnPanel = 3;
                        }
                        else
                        {
                            shortcutsOnPanel = 4;
                        }
                    }

                    // The order here sets each tile's index, which RefreshPreviewShortcuts depends
                    // on when it refreshes the first 3, 4 or 6 entries.
                    SetShortcutSetting(settingsService, SettingShortcut.Wifi);
                    SetShortcutSetting(settingsService, SettingShortcut.ModeCurrent);
                    SetShortcutSetting(settingsService, SettingShortcut.Sound);

                    if (shortcutsOnPanel >= 4)
                    {
                        SetShortcutSetting(settingsService, SettingShortcut.Flashlight);
                    }

                    if (shortcutsOnPanel == 6)
                    {
                        SetShortcutSetting(settingsService, SettingShortcut.Bluetooth);
                        SetShortcutSetting(settingsService, SettingShortcut.Reminders);
                    }
                }
            });
        }

        /// <summary>
        /// Appends one tile and queries only this setting's state. The name comes from the resource
        /// key "Shortcut" plus the id, and the icon from the lowercased id, e.g. Wifi gives
        /// "ic_wifi_white.png".
        /// </summary>
        void SetShortcutSetting(ISettingsService service, SettingShortcut id)
        {
            Tuple<SettingShortcut, int> state = service.CheckSettingState(id);

            ShortcutsList.Add(new Shortcut
            {
                Id = id,
                Name = AppResources.ResourceManager.GetString("Shortcut" + id.ToString()),
                Icon = string.Format("ic_{0}_white.png", id.ToString().ToLower()),
                Color = GlobalConstants.SettingBgColor
            });

            // The flashlight state is not read at creation, so its shortcut keeps the default look
            // until it is toggled. Link-only shortcuts have no state (null).
            if (id != SettingShortcut.Flashlight && state != null)
            {
                // The tile was just appended, so Count - 1 is its index.
                SetShortcutState(ShortcutsList.Count - 1, state.Item2);
            }
        }

        /// <summary>
        /// Runs only when the list is null or holds at most six tiles, which covers the preview
        /// row. With recreate false, existing tiles stay first and missing ids are appended in enum
        /// order, so the preview indexes stay valid.
        /// </summary>
        public async Task CreateShortcuts(bool recreate)
        {
            await Task.Run(() =>
            {
                if (ShortcutsList == null || ShortcutsList.Count == 0 || ShortcutsList.Count <= 6)
                {
                    if (ShortcutsList == null || recreate)
                    {
                        // When recreate is true every id is added again. A fresh list is needed so
                        // that no tile appears twice.
                        ShortcutsList = new List<Shortcut>();
                    }

                    Dictionary<SettingShortcut, int> settingsDict = DependencyService.Get<ISettingsService>().CheckSettingsState();

                    AndroidVersionCodes version = DependencyService.Get<IDevice>().SdkVersion;

                    foreach (SettingShortcut item in Enum.GetValues(typeof(SettingShortcut)))
                    {
                        //Setting item visible only for Android 5.1+
                        if (item == SettingShortcut.Mode6 && version < AndroidVersionCodes.LollipopMr1)
                        {
                            continue;
                        }

                        // An id already present exactly once is skipped. An id with zero entries,
                        // or more than one, is added again.
                        if (recreate || ShortcutsList.Count(s => s.Id == item) != 1)
                        {
                            Shortcut shortcut = new Shortcut
                            {
                                Id = item,
                                Name = AppResources.ResourceManager.GetString("Shortcut" + item.ToString()),
                                Icon = string.Format("ic_{0}_white.png", item.ToString().ToLower()),
                                Color = GlobalConstants.SettingBgColor
                            };

                            ShortcutsList.Add(shortcut);

                            // Ids missing from the batch state dictionary keep their default look.
                            if (settingsDict.ContainsKey(item))
                            {
                                SetShortcutState(ShortcutsList.Count - 1, settingsDict[item]);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Stores the raw value and then styles the tile by its id. The index must be valid for
        /// ShortcutsList.
        /// </summary>
        void SetShortcutState(int index, int value)
        {
            ShortcutsList[index].SettingValue = value;
            if (ShortcutsList[index].Id == SettingShortcut.Brightness)
            {
                // A negative brightness value gets the auto icon and an empty fill bar.
                if (value < 0)
                {
                    ShortcutsList[index].Color2 = Color.FromHex("#0036a4cf");
                    ShortcutsList[index].Bg2Width = 0;
                    ShortcutsList[index].Icon = "ic_brightness_auto_white.png";
                }
                else
                {
                    ShortcutsList[index].Color2 = GlobalConstants.SettingActiveColor;
                    // Scales the value to a bar width of 0 to 50, truncated; for example, 127
                    // gives 6350 / 255, which is 24.
                    ShortcutsList[index].Bg2Width = (int)(((double)value) * 50 / 255);

                    // The icon is chosen in steps of about a quarter of 255. Values of 255 and
                    // above use the full icon.
                    if (value >= 0 && value < 63)
                    {
                        ShortcutsList[index].Icon = "ic_brightness_0_white.png";
                    }

                    if (value >= 63 && value < 127)
                    {
                        ShortcutsList[index].Icon = "ic_brightness_25_white.png";
                    }

                    if (value >= 127 && value < 191)
                    {
                        ShortcutsList[index].Icon = "ic_brightness_50_white.png";
                    }

                    if (value >= 191 && value < 255)
                    {
                        ShortcutsList[index].Icon = "ic_brightness_75_white.png";
                    }

                    if (value >= 255)
                    {
                        ShortcutsList[index].Icon = "ic_brightness_100_white.png";
                    }
                }
            }
            else if (ShortcutsList[index].Id == SettingShortcut.SleepTimeout)
            {
                // The tile is active above 15000. The extra text uses whole seconds below 60000
                // and whole minutes otherwise, truncated; for example, 30000 shows 30 with the
                // seconds letter, and 90000 shows 1 with the minutes letter.
                ShortcutsList[index].Color = value > 15000 ? GlobalConstants.SettingActiveColor : GlobalConstants.SettingBgColor;
                if (value < 60000)
                {
                    ShortcutsList[index].ExtraText = string.Format("{0} {1}", value / 1000, AppResources.SecondFirstLetter);
                }
                else
                {
                    ShortcutsList[index].ExtraText = string.Format("{0} {1}", value / 60000, AppResources.MinuteFirstLetter);
                }
            }
            else if (ShortcutsList[index].Id == SettingShortcut.Sound)
            {
                //sound ring-vibrate-silent
                ShortcutsList[index].Color = value == 2 ? GlobalConstants.SettingActiveColor : GlobalConstants.SettingBgColor;

                ShortcutsList[index].Icon = value == 2 ? "ic_sound_on_white.png" :
                        value == 1 ? "ic_sound_vibrate_white.png" : "ic_sound_mute_white.png";
            }
            else
            {
                // The remaining shortcuts count as active at any value of 1 or more.
                ShortcutsList[index].Color = value >= 1 ? GlobalConstants.SettingActiveColor : GlobalConstants.SettingBgColor;
            }
        }

        /// <summary>
        /// Re-reads, one query per tile, the state of the first 3, 4 or 6 tiles, using the same
        /// device rule as CreateShortcutsShort. A null state leaves that tile unchanged.
        /// </summary>
        public void RefreshPreviewShortcuts()
        {
            if (ShortcutsList == null)
            {
                return;
            }

            int shortcutsOnPanel = 6;

            if (DeviceHelper.IsPhone())
            {
                if (DeviceHelper.IsSmallSceen())
                {
                    shortcutsOnPanel = 3;
                }
                else
                {
                    shortcutsOnPanel = 4;
                }
            }

            for (int i = 0; i < shortcutsOnPanel && i < ShortcutsList.Count; i++)
            {
                Tuple<SettingShortcut, int> setting = DependencyService.Get<ISettingsService>().CheckSettingState(ShortcutsList[i].Id);
                if (setting != null)
                {
                    SetShortcutState(i, setting.Item2);
                }
            }
        }

        /// <summary>
        /// One batch query for all states. Tiles whose id is missing from the dictionary are left
        /// unchanged.
        /// </summary>
        public void RefreshAllShortcuts()
        {
            Dictionary<SettingShortcut, int> settingsDict = DependencyService.Get<ISettingsService>().CheckSettingsState();

            for (int i = 0; i < ShortcutsList.Count; i++)
            {
                if (settingsDict.ContainsKey(ShortcutsList[i].Id))
                {
                    SetShortcutState(i, settingsDict[ShortcutsList[i].Id]);
                }
            }
        }

        /// <summary>
        /// Updates the single tile whose id matches the changed setting. A change for an id without
        /// a tile is ignored.
        /// </summary>
        public void OnSettingChanged(object sender, EventArgs<Tuple<SettingShortcut, int>> e)
        {
            Shortcut shortcut = ShortcutsList.FirstOrDefault(x => x.Id == e.Value.Item1);
            if (shortcut != null)
            {
                SetShortcutState(ShortcutsList.IndexOf(shortcut), e.Value.Item2);
            }
        }

        bool _showFeedback = false;
        public bool ShowFeedback
        {
            get { return _showFeedback; }
            set
            {
                if (_showFeedback == value)
                    return;

                _showFeedback = value;
                RaisePropertyChanged(() => ShowFeedback);
            }
        }

        public void HideFeedback()
        {
            ShowFeedback = false;
        }

        RelayCommand _goToFeedbackPage;
        public RelayCommand GoToFeedbackPage
        {
            get
            {
                // After a 10 ms delay, selects the Feedback item in the navigation menu.
                return _goToFeedbackPage ?? (_goToFeedbackPage = new RelayCommand(async () =>
                {
                    await Task.Delay(10);
                    NavigationDrawerItem menu = App.Locator.NavigationBar.MenuItems.FirstOrDefault(x => x.MenuType == MenuType.Feedback);
                    App.Locator.NavigationBar.SelectedPageItem = menu;
                }));
            }
        }

        RelayCommand _goToPrivacyPolicy;
        public RelayCommand GoToPrivacyPolicy
        {
            get
            {
                // Opens the privacy policy in the system browser and ignores any failure.
                return _goToPrivacyPolicy ?? (_goToPrivacyPolicy = new RelayCommand(() =>
                {
                    try
                    {
                        Device.OpenUri(new Uri("http://privacy.example/mobile/bs/privacy_bs_android.html"));
                    }
                    catch { }
                }));
            }
        }

        RelayCommand _goToProPage;
        public RelayCommand GoToProPage
        {
            get
            {
                return _goToProPage ?? (_goToProPage = new RelayCommand(async() =>
                {
                    await Task.Delay(10);
                    NavigationDrawerItem menu = App.Locator.NavigationBar.MenuItems.FirstOrDefault(x => x.MenuType == MenuType.GoProPage);
                    App.Locator.NavigationBar.SelectedPageItem = menu;
                }));
            }
        }

        /// <summary>
        /// Does nothing unless App.FullVersion is already true. It then hides ads both on the
        /// shared ads instance and on the page, which must be a Pages.MainPage.
        /// </summary>
        public void ActivateFullVersion()
        {
            if (App.FullVersion)
            {
                Ads.Ads.Instance.HideAds();
                ((Pages.MainPage)MainPage).HideAds();
            }
        }

        /// <summary>
        /// Each tuple is (type, value) and uses the short path. That path contains no await, so the
        /// returned task is already complete and is not awaited.
        /// </summary>
        public void CheckPromos(List<Tuple<int, string>> promos)
        {
            foreach (var e in promos)
            {
                CheckPromosInternal(e.Item1, e.Item2, true);
            }
        }

        /// <summary>
        /// Each tuple is (id, type, value, title, content). Promotions are processed one after
        /// another, and each finishes before the next starts.
        /// </summary>
        public async Task CheckPromos(List<Tuple<int, int, string, string, string>> promos)
        {
            foreach (var e in promos)
            {
                await CheckPromosInternal(e.Item2, e.Item3, false, e.Item4, e.Item5, e.Item1);
            }
        }

        /// <summary>
        /// Only type 1 acts, and only while the app is not yet the full version, so a second
        /// matching promotion changes nothing. The flag is saved to the database before the
        /// in-memory flag is set and ads are hidden.
        /// </summary>
        async Task CheckPromosInternal(int type, string value, bool short1, string msgT = "", string msgC = "", int id = 0)
        {
            if (type == 1)
            {
                if (App.FullVersion == false)
                {
                    DbHelper.SetSetting("FullVersion", true);
                    App.FullVersion = true;
                    App.Locator.Main.ActivateFullVersion();

                    // The long form reports the promotion id only when a device id is available,
                    // then shows the alert with the given title and text.
                    if (!short1)
                    {
                        string viewId = DependencyService.Get<IDevice>().GetUniqueDeviceId();
                        if (string.IsNullOrEmpty(viewId) == false)
                        {
                            await BatteryStatusWcf.SavePromotion(viewId, id);
                        }

                        await MainPage.DisplayAlert(msgT, msgC, AppResources.Ok);
                    }
                }
            }
        }

        bool _chargingMarkersAreVisible;
        public bool ChargingMarkersAreVisible
        {
            get { return _chargingMarkersAreVisible; }
            set
            {
                if (_chargingMarkersAreVisible == value)
                    return;

                _chargingMarkersAreVisible = value;
                // Raises the notification by its name as a string, unlike the other setters, which
                // use a lambda.
                RaisePropertyChanged("ChargingMarkersAreVisible");
            }
        }
    }
}
