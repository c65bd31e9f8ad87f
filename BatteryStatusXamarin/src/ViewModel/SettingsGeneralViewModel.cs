/*
 * Holds the app's general settings for a settings page and saves most of them to the settings
 * database from their property setters. LoadSettings reads the values back with defaults, and the
 * constructor calls it. Most setters return early on an unchanged value, then save it, update the
 * field and raise PropertyChanged. Changing the data-collection period works like a dialog:
 * OpenChangeDataPeriod takes snapshots, ChangeDataPeriodOk asks before deleting older log entries,
 * and ChangeDataPeriodCancel restores the snapshots. SetStartProperties records a starting copy of
 * some settings, and UpdateDataIfPropertiesChanged compares against it to refresh stats, the
 * battery image or the charging markers on the main view model, so the first must run before the
 * second.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Command;
using Shared.Helpers;
using Shared.Services;
using BatteryStatusXamarin.Services;
using Shared.Model;
using Shared.Resources;
using BatteryStatusXamarin.Pages;

namespace BatteryStatusXamarin.ViewModel
{
    /// <summary>
    /// Each setter writes straight to the database, so a change is stored as soon as the bound
    /// control changes it, not when the page is left.
    /// </summary>
    public class SettingsGeneralViewModel : ViewModelBase
    {
        #region Variables
        private bool _openAppWhenPlugging;
        private bool _showChargingMarkers;
        private bool _flashlightOffOnExit;
        private bool _flashlightOffOnLock;

        private int _temperatureScaleSelectedIndex;

        private int _timeLeftDataSourceSelectedIndex;
        /// <summary>
        /// The *Start fields are written only by SetStartProperties and read only by
        /// UpdateDataIfPropertiesChanged; until SetStartProperties runs they stay at zero.
        /// </summary>
        private int TimeLeftDataSourceSelectedIndexStart;
        private int _timeLeftFormatSelectedIndex;
        private int TimeLeftFormatSelectedIndexStart;

        private string _timeLeftFormatText1;
        private string _timeLeftFormatText2;

        /// <summary>
        /// These starting values matter during LoadSettings because each threshold setter compares
        /// against the other. With a stored High of 30, loading High first sees the initial Medium
        /// of 35, so Medium is pushed to 29 and saved before the stored Medium is loaded.
        /// </summary>
        private int _batteryLevelThresholdHigh = 70;
        private int BatteryLevelThresholdHighStart;
        private int _batteryLevelThresholdMedium = 35;
        private int BatteryLevelThresholdMediumStart;

        private int _referenceLevelMin;
        private int ReferenceLevelMinStart;
        private int _referenceLevelMax;
        private int ReferenceLevelMaxStart;

        // data collection
        private string[] _gatherDataPeriodTypesArray =
        {
            AppResources.GatherDataPeriodTypeDay,
            AppResources.GatherDataPeriodTypeMonth,
        };

        /// <summary>
        /// Shows or hides the panel where the data-collection period is edited.
        /// </summary>
        private bool _changeDataPeriodViewIsVisible;

        private ObservableCollection<string> _gatherDataPeriodTypes = new ObservableCollection<string>();
        /// <summary>
        /// Index 0 is the day entry and 1 the month entry, in the order of
        /// _gatherDataPeriodTypesArray; ChangeDataPeriodOk reads 0 as days and anything else as
        /// months.
        /// </summary>
        private int _gatherDataPeriodTypeSelectedIndex = 1;

        /// <summary>
        /// Tolerance used by GatherDataPeriodValue to decide whether a value has a fractional part.
        /// </summary>
        private double _epsilon = 0.00001;
        /// <summary>
        /// With the default type index 1 this means a period of two months.
        /// </summary>
        private double _gatherDataPeriodValue = 2;

        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards.
        /// </summary>
        private RelayCommand _openChangeDataPeriod;
        private RelayCommand _changeDataPeriodOk;
        private RelayCommand _changeDataPeriodCancel;
        private RelayCommand _deleteStatsData;

        /// <summary>
        /// -1 means no edit of the period is pending; ChangeDataPeriodCancel restores a snapshot
        /// only when it is not -1.
        /// </summary>
        private int _dataPeriodValueSnapshot = -1;
        private int _dataPeriodTypeSnapshot = -1;
        /// <summary>
        /// Display text for the confirmed period, built by ParseTime.ParseStringToDaysOrMonths.
        /// </summary>
        private string _gatherDataPeriod = "";
        

        // stats
        private bool _useOnePercentHack;
        /// <summary>
        /// Set once in LoadSettings: true when App.Battery.GetBatteryPercentFromHack returns
        /// anything other than -1.
        /// </summary>
        private bool _onePercentHackIsVisible;
        #endregion

        #region public
        public bool OpenAppWhenPlugging
        {
            get { return _openAppWhenPlugging; }
            set
            {
                // Returning on an equal value keeps a repeated assignment, such as one from
                // LoadSettings, from writing the database or raising a notification.
                if (_openAppWhenPlugging == value)
                    return;
                // The value is saved before the field changes and the binding is told, the order
                // every persisted setter here follows.
                DbHelper.SetSetting("OpenAppWhenPlugging", value);
                _openAppWhenPlugging = value;
                RaisePropertyChanged(() => OpenAppWhenPlugging);
            }
        }

        public bool ShowChargingMarkers
        {
            get { return _showChargingMarkers; }
            set
            {
                if (_showChargingMarkers == value)
                    return;
                DbHelper.SetSetting("ShowChargingMarkers", value);
                _showChargingMarkers = value;
                RaisePropertyChanged(() => ShowChargingMarkers);
            }
        }

        public bool FlashlightOffOnExit
        {
            get { return _flashlightOffOnExit; }
            set
            {
                if (_flashlightOffOnExit == value)
                    return;
                DbHelper.SetSetting("FlashlightOffOnExit", value);
                _flashlightOffOnExit = value;
                RaisePropertyChanged(() => FlashlightOffOnExit);
            }
        }

        public bool FlashlightOffOnLock
        {
            get { return _flashlightOffOnLock; }
            set
            {
                if (_flashlightOffOnLock == value)
                    return;
                DbHelper.SetSetting("FlashlightOffOnLock", value);
                _flashlightOffOnLock = value;
                RaisePropertyChanged(() => FlashlightOffOnLock);
            }
        }

        /// <summary>
        /// Only the selected index is stored; what each index means is decided by its readers.
        /// </summary>
        public int TemperatureScaleSelectedIndex
        {
            get { return _temperatureScaleSelectedIndex; }
            set
            {
                if (_temperatureScaleSelectedIndex == value)
                    return;
                DbHelper.SetSetting("TemperatureScaleSelectedIndex", value);
                _temperatureScaleSelectedIndex = value;
                RaisePropertyChanged(() => TemperatureScaleSelectedIndex);
            }
        }

        public int BatteryLevelThresholdHigh
        {
            get { return _batteryLevelThresholdHigh; }
            set
            {
                // Out-of-range values are dropped silently. The lower bound of 3 keeps room for
                // Medium, since pushing Medium to value - 1 gives at least 2, Medium's own
                // minimum.
                if (_batteryLevelThresholdHigh == value || value < 3 || value > 99)
                    return;
                // Medium's setter runs while the field still holds the old High. Because value <=
                // Medium < old High, value - 1 is below the old High and Medium does not push
                // back. Example: Medium 35, High set to 30, so Medium becomes 29, then High is
                // saved as 30.
                if (value <= BatteryLevelThresholdMedium)
                {
                    BatteryLevelThresholdMedium = value - 1;
                }
                DbHelper.SetSetting("BatteryLevelThresholdHigh", value);

                _batteryLevelThresholdHigh = value;
                RaisePropertyChanged(() => BatteryLevelThresholdHigh);
            }
        }
        public int BatteryLevelThresholdMedium
        {
            get { return _batteryLevelThresholdMedium; }
            set
            {
                // The upper bound of 98 keeps value + 1 within High's limit of 99, and the lower
                // bound of 2 keeps it above 1.
                if (_batteryLevelThresholdMedium == value || value < 2 || value > 98)
                    return;
                // Mirrors the High setter. Example: High 70, Medium set to 75, so High becomes 76
                // first, and its check against the still-old Medium of 35 does not recurse; then
                // Medium is saved as 75.
                if (value >= BatteryLevelThresholdHigh)
                {
                    BatteryLevelThresholdHigh = value + 1;
                }
                DbHelper.SetSetting("BatteryLevelThresholdMedium", value);
                _batteryLevelThresholdMedium = value;
                RaisePropertyChanged(() => BatteryLevelThresholdMedium);
            }
        }

        public int TimeLeftDataSourceSelectedIndex
        {
            get { return _timeLeftDataSourceSelectedIndex; }
            set
            {
                if (_timeLeftDataSourceSelectedIndex == value)
                    return;
                DbHelper.SetSetting("TimeLeftDataSourceSelectedIndex", value);
                _timeLeftDataSourceSelectedIndex = value;
                RaisePropertyChanged(() => TimeLeftDataSourceSelectedIndex);
            }
        }

        public int TimeLeftFormatSelectedIndex
        {
            get { return _timeLeftFormatSelectedIndex; }
            set
            {
                if (_timeLeftFormatSelectedIndex == value)
                    return;
                // Besides saving, this rebuilds both preview lines. The to-zero sample is 10 to
                // under 50 hours (Next(10, 50) gives 10..49, plus a fraction under 1), and the
                // date-time sample is 5 to under 60 hours, so the example changes each time.
                DbHelper.SetSetting("TimeLeftFormatSelectedIndex", value);
                var toZeroExample = "";
                var random = new Random();
                ParseTime.ParseTimeToText(out toZeroExample, TimeSpan.FromHours(random.Next(10, 50) + random.NextDouble()), false);
                var dateTimeExample = ParseTime.EmptyDateTime(TimeSpan.FromHours(random.Next(5, 60) + random.NextDouble()), false);
                // Index 0 selects the to-zero label and example; any other index selects the
                // date-time ones.
                TimeLeftFormatText1 = $"{AppResources.TimeLeftFormatLabel}: {(value == 0 ? AppResources.TimeLeftToZero : AppResources.TimeLeftDateTime)}";
                TimeLeftFormatText2 = $"{AppResources.Example}: {(value == 0 ? toZeroExample : dateTimeExample)}";
                
                _timeLeftFormatSelectedIndex = value;
                RaisePropertyChanged(() => TimeLeftFormatSelectedIndex);
            }
        }

        public string TimeLeftFormatText1
        {
            get { return _timeLeftFormatText1; }
            set
            {
                if (_timeLeftFormatText1 == value)
                    return;
                _timeLeftFormatText1 = value;
                RaisePropertyChanged(() => TimeLeftFormatText1);
            }
        }
        public string TimeLeftFormatText2
        {
            get { return _timeLeftFormatText2; }
            set
            {
                if (_timeLeftFormatText2 == value)
                    return;
                _timeLeftFormatText2 = value;
                RaisePropertyChanged(() => TimeLeftFormatText2);
            }
        }

        /// <summary>
        /// Unlike the battery thresholds, the reference levels have no range or ordering checks in
        /// their setters.
        /// </summary>
        public int ReferenceLevelMin
        {
            get { return _referenceLevelMin; }
            set
            {
                if (_referenceLevelMin == value)
                    return;
                DbHelper.SetSetting("ReferenceLevelMin", value);
                _referenceLevelMin = value;
                RaisePropertyChanged(() => ReferenceLevelMin);
            }
        }

        public int ReferenceLevelMax
        {
            get { return _referenceLevelMax; }
            set
            {
                if (_referenceLevelMax == value)
                    return;
                DbHelper.SetSetting("ReferenceLevelMax", value);
                _referenceLevelMax = value;
                RaisePropertyChanged(() => ReferenceLevelMax);
            }
        }

        // data collection
        public ObservableCollection<string> GatherDataPeriodTypes
        {
            get { return _gatherDataPeriodTypes; }
            set
            {
                if (_gatherDataPeriodTypes == value)
                    return;
                _gatherDataPeriodTypes = value;
                RaisePropertyChanged(() => GatherDataPeriodTypes);
            }
        }
        /// <summary>
        /// Stored under the key "GatherDataPeriodType", which differs from the property name;
        /// LoadSettings reads the same key.
        /// </summary>
        public int GatherDataPeriodTypeSelectedIndex
        {
            get { return _gatherDataPeriodTypeSelectedIndex; }
            set
            {
                if (_gatherDataPeriodTypeSelectedIndex == value)
                    return;
                DbHelper.SetSetting("GatherDataPeriodType", value);
                _gatherDataPeriodTypeSelectedIndex = value;
                RaisePropertyChanged(() => GatherDataPeriodTypeSelectedIndex);
            }
        }

        public double GatherDataPeriodValue
        {
            get { return _gatherDataPeriodValue; }
            set
            {
                // The equality check uses the raw incoming value, before it is truncated and
                // clamped below.
                if (_gatherDataPeriodValue == value)
                    return;
                // Fractional input is truncated and then clamped to 1..100. Example: 2.7 becomes
                // 2, 0.4 becomes 0 and then 1, and 150 becomes 100.
                if (Math.Abs(value - (int)value) > _epsilon)
                    value = (int)value;
                if (value < 1)
                    value = 1;
                else if (value > 100)
                    value = 100;
                // Stored as an int, which is how LoadSettings and the snapshot read it back.
                DbHelper.SetSetting("GatherDataPeriodValue", (int)value);
                _gatherDataPeriodValue = value;
                RaisePropertyChanged(() => GatherDataPeriodValue);
            }
        }

        public bool ChangeDataPeriodViewIsVisible
        {
            get { return _changeDataPeriodViewIsVisible; }
            set
            {
                if (_changeDataPeriodViewIsVisible == value)
                    return;
                _changeDataPeriodViewIsVisible = value;
                RaisePropertyChanged(() => ChangeDataPeriodViewIsVisible);
            }
        }

        public RelayCommand OpenChangeDataPeriod
        {
            get
            {
                return _openChangeDataPeriod
                       ?? (_openChangeDataPeriod = new RelayCommand(
                                           () =>
                                           {
                                               ChangeDataPeriodViewIsVisible = true;
                                               // The snapshots take the values from before any edit
                                               // in the panel; the value is truncated to int,
                                               // matching how it is stored.
                                               _dataPeriodValueSnapshot = (int)GatherDataPeriodValue;
                                               _dataPeriodTypeSnapshot = GatherDataPeriodTypeSelectedIndex;
                                               SettingsGeneral.Instance.RefreshView();
                                           }));
            }
        }
        public RelayCommand ChangeDataPeriodOk
        {
            get
            {
                return _changeDataPeriodOk
                       ?? (_changeDataPeriodOk = new RelayCommand(
                                           async () =>
                                           {
                                               // A NullReferenceException anywhere in the block
                                               // ends the command without changing the panel or the
                                               // snapshots.
                                               try
                                               {
                                                   // The time is taken before the confirmation dialog
                                                   // is awaited, so the cutoff is measured from when Ok
                                                   // was pressed.
                                                   var dt = DateTime.Now;
                                                   // Days give value days. Months give ceiling(30.5 ×
                                                   // value) days, so 2 months gives 61 days and 3
                                                   // months gives 91.5, rounded up to 92.
                                                   var ts = GatherDataPeriodTypeSelectedIndex == 0 ? TimeSpan.FromDays(GatherDataPeriodValue) : TimeSpan.FromDays(Math.Ceiling( 30.5 * GatherDataPeriodValue));
                                                   // With no loaded log nothing happens: the panel
                                                   // stays open and the snapshots are kept, so a later
                                                   // Cancel can still restore them.
                                                   if (LogHelper.WholeLog != null)
                                                   {
                                                       var response = await App.Locator.NavigationBar.PageSelection.DisplayAlert(AppResources.Warning, AppResources.DeleteOlderDataWarning, AppResources.Ok, AppResources.cancelLoweCase);
                                                       // If the user declines, the panel stays open with
                                                       // the edited values already saved, and the snapshots
                                                       // still allow a Cancel.
                                                       if (response)
                                                       {
                                                           // Only entries with a Time strictly before the
                                                           // cutoff are deleted. The whole log is then reloaded
                                                           // so later readers see the shortened log.
                                                           LogHelper.DeleteEntries(LogHelper.WholeLog.Where(s => s.Time < dt.Subtract(ts)).ToList());
                                                           DependencyService.Get<ILogService>().ReloadWholeLog();
                                                           ChangeDataPeriodViewIsVisible = false;
                                                           var text = "";
                                                           ParseTime.ParseStringToDaysOrMonths(out text, (int)GatherDataPeriodValue, GatherDataPeriodTypeSelectedIndex);
                                                           GatherDataPeriod = text;
                                                           // The confirmed period is kept: the snapshots
                                                           // are cleared so a later Cancel does not undo it.
                                                           _dataPeriodValueSnapshot = -1;
                                                           _dataPeriodTypeSnapshot = -1;
                                                       }
                                                   }
                                               }
                                               catch (System.NullReferenceException)
                                               {
                                               }
                                           }));
            }
        }
        /// <summary>
        /// Restoring goes through the setters, which also write the old values back to the
        /// database, because the edits were already saved as they were made.
        /// </summary>
        public RelayCommand ChangeDataPeriodCancel
        {
            get
            {
                return _changeDataPeriodCancel
                       ?? (_changeDataPeriodCancel = new RelayCommand(
                                           () =>
                                           {
                                               if (_dataPeriodValueSnapshot != -1)
                                               {
                                                   GatherDataPeriodValue = _dataPeriodValueSnapshot;
                                               }
                                               if (_dataPeriodTypeSnapshot != -1)
                                               {
                                                   GatherDataPeriodTypeSelectedIndex = _dataPeriodTypeSnapshot;
                                               }
                                               ChangeDataPeriodViewIsVisible = false;
                                               _dataPeriodValueSnapshot = -1;
                                               _dataPeriodTypeSnapshot = -1;
                                           }));
            }
        }
        /// <summary>
        /// Updated only by LoadSettings and by a confirmed Ok, so after a cancelled edit it still
        /// shows the last confirmed period.
        /// </summary>
        public string GatherDataPeriod
        {
            get { return _gatherDataPeriod; }
            set
            {
                if (_gatherDataPeriod == value)
                    return;
                _gatherDataPeriod = value;
                RaisePropertyChanged(() => GatherDataPeriod);
            }
        }
        public RelayCommand DeleteStatsData
        {
            get
            {
                return _deleteStatsData
                       ?? (_deleteStatsData = new RelayCommand(
                                           async () =>
                                           {
                                               // After confirmation every stored log entry is
                                               // deleted, then the in-memory collections on the
                                               // chart and log view models are cleared and the main
                                               // stats are refreshed, before the user is told the
                                               // data is gone.
                                               var response = await App.Locator.NavigationBar.PageSelection.DisplayAlert(AppResources.Warning, AppResources.DeleteDataQuestion1, AppResources.Ok, AppResources.cancelLoweCase);
                                               if (response)
                                               {
                                                   LogHelper.DeleteAllData();
                                                   DependencyService.Get<ILogService>().ReloadWholeLog();
                                                   // These collections are cleared here directly
                                                   // because deleting the stored data does not empty
                                                   // view models that are already loaded.
                                                   App.Locator.MainChart.Logs.Clear();
                                                   App.Locator.MainChart.LogPercent.Clear();
                                                   App.Locator.MainChart.LogRate.Clear();
                                                   App.Locator.MainChart.LogStartPercent.Clear();
                                                   App.Locator.MainChart.LogStartRate.Clear();
                                                   App.Locator.Log.Logs2.Clear();
                                                   App.Locator.Main.RefreshStatsAndBattery(false);
                                                   await App.Locator.NavigationBar.PageSelection.DisplayAlert(AppResources.DataDeletedTitle, AppResources.DataDeletedText, AppResources.Ok);
                                               }
                                           }));
            }
        }
        public bool UseOnePercentHack
        {
            get { return _useOnePercentHack; }
            set
            {
                if (_useOnePercentHack == value)
                    return;
                DbHelper.SetSetting("UseOnePercentHack", value);
                _useOnePercentHack = value;
                RaisePropertyChanged(() => UseOnePercentHack);
            }
        }
        public bool OnePercentHackIsVisible
        {
            get { return _onePercentHackIsVisible; }
            set
            {
                if (_onePercentHackIsVisible == value)
                    return;
                _onePercentHackIsVisible = value;
                RaisePropertyChanged(() => OnePercentHackIsVisible);
            }
        }
        #endregion
        #region Functions
        /// <summary>
        /// Settings are loaded at construction, so bindings see stored values from the first read.
        /// </summary>
        public SettingsGeneralViewModel()
        {
            LoadSettings();
        }

        /// <summary>
        /// Values are assigned through the setters, so each one is normalized, clamped and saved
        /// again, and raises a notification when it differs from the field.
        /// </summary>
        public void LoadSettings()
        {
            // Fills the picker's items before the selected type index is loaded.
            GatherDataPeriodTypes = new ObservableCollection<string>(_gatherDataPeriodTypesArray);
            OnePercentHackIsVisible = App.Battery.GetBatteryPercentFromHack() != -1;
            GatherDataPeriodValue = DbHelper.GetSetting("GatherDataPeriodValue", 2);
            GatherDataPeriodTypeSelectedIndex = DbHelper.GetSetting("GatherDataPeriodType", 1);

            // High is loaded before Medium; see the threshold fields for how a stored High at or
            // below the initial Medium is adjusted.
            BatteryLevelThresholdHigh = DbHelper.GetSetting("BatteryLevelThresholdHigh", 70);
            BatteryLevelThresholdMedium = DbHelper.GetSetting("BatteryLevelThresholdMedium", 35);
            TemperatureScaleSelectedIndex = DbHelper.GetSetting("TemperatureScaleSelectedIndex", 0);
            TimeLeftDataSourceSelectedIndex = DbHelper.GetSetting("TimeLeftDataSourceSelectedIndex", 0);
            // When the stored index equals the current field, this setter returns before building
            // the preview lines, so they are built again unconditionally below.
            TimeLeftFormatSelectedIndex = DbHelper.GetSetting("TimeLeftFormatSelectedIndex", 0);
            ReferenceLevelMin = DbHelper.GetSetting("ReferenceLevelMin", 0);
            ReferenceLevelMax = DbHelper.GetSetting("ReferenceLevelMax", 100);

            FlashlightOffOnExit = DbHelper.GetSetting("FlashlightOffOnExit", true);
            FlashlightOffOnLock = DbHelper.GetSetting("FlashlightOffOnLock", false);

            UseOnePercentHack = DbHelper.GetSetting("UseOnePercentHack", false);
            OpenAppWhenPlugging = DbHelper.GetSetting("OpenAppWhenPlugging", false);
            ShowChargingMarkers = DbHelper.GetSetting("ShowChargingMarkers", false);

            var toZeroExample = "";
            Random random = new Random();
            ParseTime.ParseTimeToText(out toZeroExample, TimeSpan.FromHours(random.Next(10, 50) + random.NextDouble()), false);
            var dateTimeExample = ParseTime.EmptyDateTime(TimeSpan.FromHours(random.Next(5, 60) + random.NextDouble()), false);
            // Same preview rule as the TimeLeftFormatSelectedIndex setter: index 0 gives the
            // to-zero text, any other the date-time text.
            TimeLeftFormatText1 = $"{AppResources.TimeLeftFormatLabel}: {(TimeLeftFormatSelectedIndex == 0 ? AppResources.TimeLeftToZero : AppResources.TimeLeftDateTime)}";
            TimeLeftFormatText2 = $"{AppResources.Example}: {(TimeLeftFormatSelectedIndex == 0 ? toZeroExample : dateTimeExample)}";
            var text = "";
            // The period value is truncated to int to match how it is stored and shown in the
            // confirmation flow.
            ParseTime.ParseStringToDaysOrMonths(out text, (int)GatherDataPeriodValue, GatherDataPeriodTypeSelectedIndex);
            GatherDataPeriod = text;
        }

        /// <summary>
        /// Runs the cancel command first, so an unconfirmed period edit is rolled back before the
        /// starting values are captured.
        /// </summary>
        public void SetStartProperties()
        {
            // cancel if old value wasn't ok
            ChangeDataPeriodCancel.Execute(null);
            // set starting
            TimeLeftDataSourceSelectedIndexStart = TimeLeftDataSourceSelectedIndex;
            // Only these six settings are captured; the rest are not compared by
            // UpdateDataIfPropertiesChanged.
            TimeLeftFormatSelectedIndexStart = TimeLeftFormatSelectedIndex;
            BatteryLevelThresholdHighStart = BatteryLevelThresholdHigh;
            BatteryLevelThresholdMediumStart = BatteryLevelThresholdMedium;
            ReferenceLevelMinStart = ReferenceLevelMin;
            ReferenceLevelMaxStart = ReferenceLevelMax;
        }
        // intended for updating data on other pages and updating stuff like battery image
        public void UpdateDataIfPropertiesChanged()
        {
            // reload stats only
            if (TimeLeftDataSourceSelectedIndexStart != TimeLeftDataSourceSelectedIndex ||
                ReferenceLevelMinStart != ReferenceLevelMin)
            {
                // A change in data source or minimum reference level reloads stats only when the
                // power source is the battery. The charging case is handled in the block below.
                if (App.Battery.PowerSource == PowerSource.Battery)
                    App.Locator.Main.LoadMainBatteryStats(false);
            }
            // A change of time-left format reloads the stats whatever the power source is.
            if (TimeLeftFormatSelectedIndexStart != TimeLeftFormatSelectedIndex)
            {
                App.Locator.Main.LoadMainBatteryStats(false);
            }

            // A change to either threshold reloads the battery image, which suggests the image
            // depends on these levels.
            if (BatteryLevelThresholdHighStart != BatteryLevelThresholdHigh ||
               BatteryLevelThresholdMediumStart != BatteryLevelThresholdMedium)
            {
                App.Locator.Main.ReloadBatteryImage(true);
            }
            // update while charging
            if (App.Battery.PowerSource != PowerSource.Battery)
            {
                // Only ReferenceLevelMax is compared in this branch; this reload happens only when
                // the power source is not the battery.
                if (ReferenceLevelMaxStart != ReferenceLevelMax)
                {
                    App.Locator.Main.LoadMainBatteryStats(false);
                }
                // The markers setting is copied on every call while not on battery, whether or not
                // it changed.
                App.Locator.Main.ChargingMarkersAreVisible = ShowChargingMarkers;
            }
        }
        #endregion
    }
}
