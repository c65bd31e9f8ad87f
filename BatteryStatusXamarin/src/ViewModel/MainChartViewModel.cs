/*
 * Builds the data behind the battery history charts: it picks log entries for a date range,
 * derives per-entry rates of change, and turns them into chart point series for percent,
 * temperature or voltage. The constructor loads persisted settings with `_startup` raised, so the
 * setters save values but start no recalculation. After that, changing the chart type or a preset
 * date range recalculates the full chart at once. Choosing the custom range (index 10) snapshots
 * the custom dates and waits: the OK command recalculates, and the cancel command restores the
 * previous index and dates. The main page's 24-hour chart is computed separately into the `*Start`
 * collections, behind a flag that blocks overlapping runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Shared.Helpers;
using Shared.Model;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Shared.Resources;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BatteryStatusXamarin.ViewModel
{
    public class MainChartViewModel : ViewModelBase
    {
        /// <summary>
        /// True only while the constructor runs `LoadMainChartSettings`, so the index setters
        /// persist loaded values without calling `CalculateChart`.
        /// </summary>
        private bool _startup;

        /// <summary>
        /// The order is significant: `DateRangeSelectedIndex` indexes this list, index 10 (the last
        /// entry) is the custom range that the code treats specially, and the setter rejects
        /// anything outside 0–10. The default index 2 is the last-24-hours entry.
        /// </summary>
        private static string[] _dateRangeOptionsArray =
        {
            AppResources.DateRangeToday,
            AppResources.DateRangeYesterday,
            AppResources.DateRangeLast24Hours,
            AppResources.DateRangeLast48Hours,
            AppResources.DateRangeSinceLastCharge,
            AppResources.DateRangeLast7Days,
            AppResources.DateRangeLast14Days,
            AppResources.DateRangeLast30Days,
            AppResources.DateRangeThisMonth,
            AppResources.DateRangeLastMonth,
            AppResources.DateRangeCustomRange
        };

        /// <summary>
        /// Positions match the `case 0`, `1` and `2` branches of `CalculateChart`: percent,
        /// temperature, voltage.
        /// </summary>
        private static string[] _chartTypeArray =
        {
            AppResources.PercentFirstUpper,
            AppResources.Temperature,
            AppResources.Voltage
        };

        public MainChartViewModel() {
            _startup = true;
            LoadMainChartSettings();
            _startup = false;
        }

        /// <summary>
        /// Sets the hint label, then reads the custom dates and both selected indexes from
        /// `DbHelper`. The settings defaults are a custom range from one day ago to now, date range
        /// index 2, and chart type 0.
        /// </summary>
        public void LoadMainChartSettings()
        {
            try
            {
                // The tap hint is shown until `ShowFullChartCmd` has stored the
                // `MainChartFirstView` key. If `Application.Current` is null, the else branch runs
                // and the date-range label is used.
                if (Application.Current != null && !Application.Current.Properties.ContainsKey("MainChartFirstView"))
                {
                    Last24Label = AppResources.TapChartForDetails;
                }
                else
                {
                    Last24Label = AppResources.DateRangeLast24Hours;
                }
            }
            catch
            {
                // Any exception while reading `Properties` falls back to the hint text.
                Last24Label = AppResources.TapChartForDetails;
            }

            CustomStartDate = DbHelper.GetSetting("Chart1CustomStartDate", DateTime.Now.AddDays(-1), true);
            CustomEndDate = DbHelper.GetSetting("Chart1CustomEndDate", DateTime.Now, true);
            // This goes through the setter, so it writes the value back and records
            // `_previousDateRangeIndex`. If the stored value is 0, the setter returns early and
            // the previous index stays -1.
            DateRangeSelectedIndex = DbHelper.GetSetting("DateRangeSelectedIndex1", 2);
            ChartTypeSelectedIndex = DbHelper.GetSetting("ChartTypeSelectedIndex", 0);
        }

        /// <summary>
        /// `_logs`, `_logPercent` and `_logRate` feed the full chart page. The `_logsStart` group
        /// below feeds the 24-hour chart on the main page.
        /// </summary>
        private ObservableCollection<LogItem> _logs = new ObservableCollection<LogItem>();

        private ObservableCollection<ChartDataPoint> _logPercent = new ObservableCollection<ChartDataPoint>();
        private ObservableCollection<ChartDataPoint> _logRate = new ObservableCollection<ChartDataPoint>();

        private ObservableCollection<LogItem> _logsStart = new ObservableCollection<LogItem>();
        private ObservableCollection<ChartDataPoint> _logStartPercent = new ObservableCollection<ChartDataPoint>();
        private ObservableCollection<ChartDataPoint> _logStartRate = new ObservableCollection<ChartDataPoint>();

        private ObservableCollection<string> _dateRangeOptions =
            new ObservableCollection<string>(_dateRangeOptionsArray);

        private GalaSoft.MvvmLight.Command.RelayCommand _customDateOkCmd;

        /// <summary>
        ///     Gets the Ok command.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CustomDateOkCmd
        {
            get
            {
                // Created lazily on first access and then cached, so bindings always get the same
                // command instance.
                return _customDateOkCmd ?? (_customDateOkCmd = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Clears the flag before recalculating, because the custom dates chosen on the
                    // page are already stored through their setters.
                    CustomDateRangePageOpened = false;

                    CalculateChart();
                }));
            }
        }

        private GalaSoft.MvvmLight.Command.RelayCommand _customDateCancelCmd;

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CustomDateCancelCmd
        {
            get
            {
                return _customDateCancelCmd ?? (_customDateCancelCmd = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // Suppresses the `CalculateChart` call that the index setter would otherwise
                    // make while the previous index is restored. The setter clears this flag again
                    // once it accepts a change.
                    _dontRecalculateChart = true;
                    // Restores the index and the dates snapshotted when index 10 was selected, so
                    // the chart keeps matching the range it was last drawn for.
                    DateRangeSelectedIndex = _previousDateRangeIndex;
                    CustomStartDate = _customStartDateOld;
                    CustomEndDate = _customEndDateOld;
                    CustomDateRangePageOpened = false;
                }));
            }
        }

        /// <summary>
        /// This is `async void`, so callers cannot await it. The modal page is popped first, and
        /// only then is the cancel logic run to revert the selection.
        /// </summary>
        public async void CustomDateCancelWithBack()
        {
            await Navigation.PopModalAsync();
            CustomDateCancelCmd.Execute(null);
        }

        private GalaSoft.MvvmLight.Command.RelayCommand _showFullChartCmd;

        /// <summary>
        ///     Gets the show full chart command.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ShowFullChartCmd
        {
            get
            {
                return _showFullChartCmd ?? (_showFullChartCmd = new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    // Pushes the full chart page and empties `Logs` before recalculating, so the
                    // new page does not show stale data while the background calculation runs.
                    await (App.Locator.Main.MainPage as MainPage).Navigation.PushModalAsync(new MainChartPage());
                    Logs = new ObservableCollection<LogItem>();

                    CalculateChart();

                    // Storing the key marks the full chart as seen; `LoadMainChartSettings` then
                    // shows the date-range label instead of the tap hint.
                    if (!Application.Current.Properties.ContainsKey("MainChartFirstView"))
                    {
                        Application.Current.Properties["MainChartFirstView"] = false;
                    }
                }));
            }
        }

        private INavigation _navigation;

        public INavigation Navigation
        {
            get { return _navigation; }
            set
            {
                // Like the other setters here, it does nothing when the value is unchanged and
                // raises `PropertyChanged` otherwise.
                if (_navigation == value)
                    return;
                _navigation = value;
                RaisePropertyChanged("Navigation");
            }
        }

        /// <summary>
        /// Snapshots of the custom dates, taken by the `DateRangeSelectedIndex` setter when index
        /// 10 is chosen and restored by the cancel command.
        /// </summary>
        private DateTime _customStartDateOld;
        private DateTime _customEndDateOld;

        private string _last24Label;

        public string Last24Label
        {
            get { return _last24Label; }
            set
            {
                if (_last24Label == value)
                    return;
                _last24Label = value;
                RaisePropertyChanged("Last24Label");
            }
        }

        private bool _sampleChartIsVisible;

        public bool SampleChartIsVisible
        {
            get { return _sampleChartIsVisible; }
            set
            {
                if (_sampleChartIsVisible == value)
                    return;
                _sampleChartIsVisible = value;
                RaisePropertyChanged("SampleChartIsVisible");
            }
        }

        private int _chartTypeSelectedIndex;

        public int ChartTypeSelectedIndex
        {
            get { return _chartTypeSelectedIndex; }
            set
            {
                if (_chartTypeSelectedIndex == value)
                    return;
                // The value is persisted before the field changes. Outside startup, every accepted
                // change redraws the full chart.
                DbHelper.SetSetting("ChartTypeSelectedIndex", value);
                _chartTypeSelectedIndex = value;
                RaisePropertyChanged("ChartTypeSelectedIndex");
                if (!_startup)
                {
                    CalculateChart();
                }
            }
        }

        private DateTime _customStartDate;

        public DateTime CustomStartDate
        {
            get { return _customStartDate; }
            set
            {
                if (_customStartDate == value)
                    return;
                // Persists each change immediately but does not recalculate; the chart updates
                // only when the OK command runs.
                DbHelper.SetSetting("Chart1CustomStartDate", value);
                _customStartDate = value;
                RaisePropertyChanged("CustomStartDate");
            }
        }

        private DateTime _customEndDate;

        public DateTime CustomEndDate
        {
            get { return _customEndDate; }
            set
            {
                if (_customEndDate == value)
                    return;
                DbHelper.SetSetting("Chart1CustomEndDate", value);
                _customEndDate = value;
                RaisePropertyChanged("CustomEndDate");
            }
        }

        private HistoryChartDataType _historyChartDataType;

        public HistoryChartDataType HistoryChartDataType
        {
            get { return _historyChartDataType; }
            set
            {
                if (_historyChartDataType == value)
                    return;
                _historyChartDataType = value;
                RaisePropertyChanged("HistoryChartDataType");
            }
        }

        private bool _customDateRangePageOpened;

        public bool CustomDateRangePageOpened
        {
            get { return _customDateRangePageOpened; }
            // Raises no change notification, so it works only as an internal flag, not as a
            // binding source.
            set { _customDateRangePageOpened = value; }
        }

        private bool _dontRecalculateChart;
        private int _dateRangeSelectedIndex;
        /// <summary>
        /// -1 until the setter first accepts a change. After that it holds the index that was
        /// active before the latest change.
        /// </summary>
        private int _previousDateRangeIndex = -1;

        public int DateRangeSelectedIndex
        {
            get { return _dateRangeSelectedIndex; }
            set
            {
                // Rejects duplicate values and anything outside 0–10, which matches the 11 entries
                // of `_dateRangeOptionsArray`.
                if (_dateRangeSelectedIndex == value || value < 0 || value > 10)
                    return;
                DbHelper.SetSetting("DateRangeSelectedIndex1", value);
                // Remembered so that cancelling the custom range can return to the range that was
                // shown before.
                _previousDateRangeIndex = _dateRangeSelectedIndex;
                _dateRangeSelectedIndex = value;
                RaisePropertyChanged("DateRangeSelectedIndex");
                // Presets recalculate at once unless the cancel command has suppressed it.
                // Choosing 10 outside startup instead snapshots the dates and calls
                // `MainChartHelper.GetDateRange(10)`, whose return value is discarded here.
                if (value != 10 && !_startup && !_dontRecalculateChart)
                {
                    CalculateChart();
                }
                else if (value == 10 && !_startup)
                {
                    _customStartDateOld = CustomStartDate;
                    _customEndDateOld = CustomEndDate;
                    CustomDateRangePageOpened = true;
                    MainChartHelper.GetDateRange(10);
                }
                // The suppression flag is one-shot: it is cleared after every accepted change,
                // whichever branch ran.
                _dontRecalculateChart = false;
            }
        }

        /// <summary>
        /// Starts at 5; `CalculateChart` raises it to 10. This setter has no equality check, so
        /// each assignment raises `PropertyChanged`.
        /// </summary>
        private int _maximumDateLabels = 5;

        public int MaximumDateLabels
        {
            get { return _maximumDateLabels; }
            set
            {
                _maximumDateLabels = value;
                RaisePropertyChanged("MaximumDateLabels");
            }
        }

        public ObservableCollection<LogItem> Logs
        {
            get { return _logs; }
            set
            {
                if (_logs == value)
                    return;
                _logs = value;
                RaisePropertyChanged("Logs");
            }
        }

        public ObservableCollection<ChartDataPoint> LogPercent
        {
            get { return _logPercent; }
            set
            {
                if (_logPercent == value)
                    return;
                _logPercent = value;
                RaisePropertyChanged("LogPercent");
            }
        }

        public ObservableCollection<ChartDataPoint> LogRate
        {
            get { return _logRate; }
            set
            {
                if (_logRate == value)
                    return;
                _logRate = value;
                RaisePropertyChanged("LogRate");
            }
        }

        public ObservableCollection<LogItem> LogsStart
        {
            get { return _logsStart; }
            set
            {
                if (_logsStart == value)
                    return;
                _logsStart = value;
                RaisePropertyChanged("LogsStart");
            }
        }

        public ObservableCollection<ChartDataPoint> LogStartPercent
        {
            get { return _logStartPercent; }
            set
            {
                if (_logStartPercent == value)
                    return;
                _logStartPercent = value;
                RaisePropertyChanged("LogStartPercent");
            }
        }

        public ObservableCollection<ChartDataPoint> LogStartRate
        {
            get { return _logStartRate; }
            set
            {
                if (_logStartRate == value)
                    return;
                _logStartRate = value;
                RaisePropertyChanged("LogStartRate");
            }
        }

        public ObservableCollection<string> DateRangeOptions
        {
            get { return _dateRangeOptions; }
            set
            {
                if (_dateRangeOptions == value)
                    return;
                _dateRangeOptions = value;
                RaisePropertyChanged("DateRangeOptions");
            }
        }

        private ObservableCollection<string> _chartTypeOptions =
            new ObservableCollection<string>(_chartTypeArray);

        public ObservableCollection<string> ChartTypeOptions
        {
            get { return _chartTypeOptions; }
            set
            {
                if (_chartTypeOptions == value)
                    return;
                _chartTypeOptions = value;
                RaisePropertyChanged("ChartTypeOptions");
            }
        }

        private string _leftAxisTitle;

        public string LeftAxisTitle
        {
            get { return _leftAxisTitle; }
            set
            {
                if (_leftAxisTitle == value)
                    return;
                _leftAxisTitle = value;
                RaisePropertyChanged("LeftAxisTitle");
            }
        }

        private string _rightAxisTitle;

        public string RightAxisTitle
        {
            get { return _rightAxisTitle; }
            set
            {
                if (_rightAxisTitle == value)
                    return;
                _rightAxisTitle = value;
                RaisePropertyChanged("RightAxisTitle");
            }
        }

        /// <summary>
        /// Initial bounds of the rate axis, replaced by `CalculatePercentChanged` whenever the log
        /// has at least two entries.
        /// </summary>
        private double _chartRateMinValue = -100;
        public double ChartRateMinValue
        {
            get { return _chartRateMinValue; }
            set
            {
                if (_chartRateMinValue == value)
                    return;
                _chartRateMinValue = value;
                RaisePropertyChanged("ChartRateMinValue");
            }
        }
        private double _chartRateMaxValue = 100;
        public double ChartRateMaxValue
        {
            get { return _chartRateMaxValue; }
            set
            {
                if (_chartRateMaxValue == value)
                    return;
                _chartRateMaxValue = value;
                RaisePropertyChanged("ChartRateMaxValue");
            }
        }

        /// <summary>
        /// A public delegate field rather than an event. It is invoked at the end of
        /// `CalculateChart`, with the new `Logs` collection as sender.
        /// </summary>
        public EventHandler _chartRecalculatedEvent;

        /// <summary>
        /// This is `async void`, so callers cannot await completion or observe exceptions. The work
        /// runs inside `Task.Run`, so the property assignments and their `PropertyChanged`
        /// notifications happen on a thread-pool thread.
        /// </summary>
        public async void CalculateChart()
        {
            await Task.Run(() =>
            {
                // Entries are selected and their change fields computed first, because every
                // series below reads those fields.
                var log = SelectDateRange();
                CalculatePercentChanged(ref log);

                Logs = new ObservableCollection<LogItem>(log);

                // Index 0 maps percent and its hourly rate, 1 maps temperature and its step
                // difference, and 2 maps voltage and its step difference. Any other value leaves
                // the axis titles and series as they were, and only `Logs` is replaced.
                switch (ChartTypeSelectedIndex)
                {
                    case 0:
                        LeftAxisTitle = AppResources.Percent.ToLower();
                        RightAxisTitle = AppResources.Rate.ToLower();
                        HistoryChartDataType = HistoryChartDataType.Percentage;
                        LogPercent =
                            new ObservableCollection<ChartDataPoint>(
                                log.Select(i => new ChartDataPoint(i.Time, i.Percent)));
                        LogRate =
                            new ObservableCollection<ChartDataPoint>(
                                log.Select(i => new ChartDataPoint(i.Time, i.PercentChange)));
                        break;
                    case 1:
                        LeftAxisTitle = AppResources.Temperature.ToLower();
                        RightAxisTitle = AppResources.Variation.ToLower();
                        HistoryChartDataType = HistoryChartDataType.Temperature;
                        // This setting comes from `SettingsHelper`, not `DbHelper`. A value of 0
                        // selects the `Temperature` fields; any other value selects the
                        // `TemperatureF` fields.
                        if (SettingsHelper.GetSetting("TemperatureScaleSelectedIndex", 0) == 0)
                        {
                            LogPercent =
                                new ObservableCollection<ChartDataPoint>(
                                    log.Select(i => new ChartDataPoint(i.Time, i.Temperature)));
                            LogRate =
                                new ObservableCollection<ChartDataPoint>(
                                    log.Select(i => new ChartDataPoint(i.Time, i.TemperatreChange)));
                        }
                        else
                        {
                            LogPercent =
                                new ObservableCollection<ChartDataPoint>(
                                    log.Select(i => new ChartDataPoint(i.Time, i.TemperatureF)));
                            LogRate =
                                new ObservableCollection<ChartDataPoint>(
                                    log.Select(i => new ChartDataPoint(i.Time, i.TemperatreFChange)));
                        }
                        break;
                    case 2:
                        LeftAxisTitle = AppResources.Voltage.ToLower();
                        RightAxisTitle = AppResources.Variation.ToLower();
                        HistoryChartDataType = HistoryChartDataType.Voltage;
                        LogPercent =
                            new ObservableCollection<ChartDataPoint>(
                                log.Select(i => new ChartDataPoint(i.Time, i.Voltage)));
                        LogRate =
                            new ObservableCollection<ChartDataPoint>(
                                log.Select(i => new ChartDataPoint(i.Time, i.VoltageChange)));
                        break;
                }

                MaximumDateLabels = 10;

                // The null check avoids invoking an unassigned delegate.
                if (_chartRecalculatedEvent != null)
                    _chartRecalculatedEvent(Logs, EventArgs.Empty);
            });
        }

        private bool _calculateChartOnMainPageInProgress;

        // Calculate Chart on Main Page - 24 hours
        public async Task CalculateChartOnMainPage()
        {
            // Guards against overlapping runs: a second call made while one is in progress returns
            // a completed task at once and does no work.
            if (_calculateChartOnMainPageInProgress)
            {
                return;
            }

            _calculateChartOnMainPageInProgress = true;

            await Task.Run(() =>
            {
                // Passing `true` always selects the last 24 hours, whatever
                // `DateRangeSelectedIndex` is.
                var log = SelectDateRange(true);
                CalculatePercentChanged(ref log);

                LogsStart = new ObservableCollection<LogItem>(log);

                LogStartPercent =
                    new ObservableCollection<ChartDataPoint>(
                        log.Select(i => new ChartDataPoint(i.Time, i.Percent)));
                LogStartRate =
                    new ObservableCollection<ChartDataPoint>(
                        log.Select(i => new ChartDataPoint(i.Time, i.PercentChange)));

                // With fewer than two points no line can be drawn, so the sample chart is shown
                // instead.
                if (LogStartPercent.Count < 2)
                {
                    SampleChartIsVisible = true;
                }
                else
                {
                    SampleChartIsVisible = false;
                }

                // The flag is cleared inside the background work, after all collections have been
                // assigned.
                _calculateChartOnMainPageInProgress = false;
            });
        }

        /// <summary>
        /// `PercentChange` is measured in percent per hour from an anchor entry, which moves only
        /// when the percent has changed and at least 0.33 minutes have passed. For example, with
        /// the anchor at 80% at 10:00 and an entry at 78% at 10:30, the rate is -2 / 0.5 = -4 and
        /// that entry becomes the anchor. Entries that fail either test keep their existing
        /// `PercentChange`.
        /// </summary>
        private void CalculatePercentChanged(ref List<LogItem> log)
        {
            // With zero or one entry it returns before `Min`/`Max`, which would throw on an empty
            // list. The axis bounds then stay unchanged.
            if (log.Count <= 1)
                return;

            log[0].PercentChange = 0;
            var lastPercent = log[0];

            for (var i = 1; i < log.Count; i++)
            {
                var change = log[i].Percent - lastPercent.Percent;
                if (change != 0)
                {
                    // `Duration()` makes the gap positive even if entries are out of time order. A
                    // gap of 12 hours or more yields a rate of 0 instead of an averaged slope.
                    var diff = log[i].Time.Subtract(lastPercent.Time).Duration();
                    if (diff.TotalMinutes >= 0.33)
                    {
                        if (diff.TotalHours < 12)
                        {
                            log[i].PercentChange = (double) change/diff.TotalHours;
                        }
                        else
                        {
                            log[i].PercentChange = 0;
                        }
                        lastPercent = log[i];
                    }
                }
                // Temperature and voltage changes are plain differences from the immediately
                // preceding entry, not from the percent anchor.
                log[i].TemperatreChange = log[i].Temperature - log[i - 1].Temperature;

                log[i].TemperatreFChange = log[i].TemperatureF - log[i - 1].TemperatureF;

                log[i].VoltageChange = log[i].Voltage - log[i - 1].Voltage;
            }
            // Because `log[0].PercentChange` is 0, the range always includes 0. For example, rates
            // of -4 and 0 give an axis from -9 to 5.
            var min = log.Min(v => v.PercentChange);
            var max = log.Max(v => v.PercentChange);

            ChartRateMinValue = min - 5;
            ChartRateMaxValue = max + 5;
        }

        /// <summary>
        /// There are three sources: the last 24 hours for the main page, inclusive custom bounds
        /// for index 10, and `MainChartHelper` for every other preset.
        /// </summary>
        private List<LogItem> SelectDateRange(bool mainpage = false)
        {
            if (mainpage)
            {
                // `ToList()` copies `WholeLog` before filtering to entries from the last day
                // relative to `DateTime.Now`.
                return new List<LogItem>(LogHelper.WholeLog.ToList().Where(e => e.Time >= DateTime.Now.AddDays(-1)));
            }

            if (DateRangeSelectedIndex == 10)
            {
                // Both ends are inclusive, so entries exactly at `CustomStartDate` or
                // `CustomEndDate` are kept.
                return new List<LogItem>(LogHelper.WholeLog.Where(d => d.Time >= CustomStartDate &&
                                                      d.Time <= CustomEndDate));
            }

            return MainChartHelper.GetDateRange(DateRangeSelectedIndex);
        }
    }
}
