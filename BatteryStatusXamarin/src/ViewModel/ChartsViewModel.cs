/*
 * Turns the battery log in LogHelper.WholeLog into seven charts and swaps them in and out of one
 * area of the page. The constructor runs LoadAllCharts, whose Calculate methods each replace an
 * observable collection property. The charts built later by the Set methods bind their series to
 * those properties by name, so a recalculation updates a shown chart without rebuilding it.
 * NextChart and PreviousChart slide the Grid taken from Page, step _currentChartIndex around 0 to
 * 6 and call LoadChart, which builds a new chart for that index and assigns CurrentChart1. The
 * CurrentChart1 setter resets title size, padding, comparison buttons and the charging speed
 * picker, so each Set method changes those only after assigning the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Xamarin.Forms;

using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Pages;
using Syncfusion.SfChart.XForms;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using BatteryStatusXamarin.CustomControls;

namespace BatteryStatusXamarin.ViewModel
{
	/// <summary>
	/// Inherits RaisePropertyChanged from the MvvmLight ViewModelBase. Each public setter compares
	/// with the stored value and returns early when they are equal, so assigning the same value
	/// raises no change and runs none of the setter's side effects.
	/// </summary>
	public class ChartsViewModel:ViewModelBase
	{		
        #region Fields

        /// <summary>
        /// Picker labels for the charging speed chart, in the order Battery, AC, USB, Wireless;
        /// that order must match types 0 to 3 in CalculateChargingSpeedByPercent. The first label
        /// has its first letter upper-cased, and the others have trailing colon characters trimmed.
        /// Being static, the array is built once, from the resources as they read when the class is
        /// first used.
        /// </summary>
        private static string[] _chartChargingSpeedTypes= new String[4] { AppResources.ChartPowerSourceBattery.Substring(0, 1).ToUpper() + AppResources.ChartPowerSourceBattery.Substring(1), AppResources.ChargingAC.TrimEnd(AppResources.Colon.ToCharArray()), AppResources.ChargingUSB.TrimEnd(AppResources.Colon.ToCharArray()),AppResources.ChargingWireless.TrimEnd(AppResources.Colon.ToCharArray())};
        /// <summary>
        /// Y-axis picker labels: index 0 is minutes per percent and index 1 is percent per hour,
        /// matching how CalculateChargingSpeedByPercent reads
        /// ChartChargingSpeedAxisTypeSelectedIndex.
        /// </summary>
        private static string[] _chartChargingSpeedAxisTypes = new String[2] { AppResources.Minute2 , $"% / {AppResources.Hour1}" };

        /// <summary>
        /// Slide distance for the chart change animation, read from the IDisplay service in the
        /// constructor.
        /// </summary>
        double _screenwidth;
        
        /// <summary>
        /// The second child of the page's root Grid, cached by the Page setter. NextChart and
        /// PreviousChart move it, so Page must be set before either is called.
        /// </summary>
        Grid _chartView;
        Charts _page;
        /// <summary>
        /// Index of the shown chart, 0 to 6, matching the cases in LoadChart and GetChartHint.
        /// CalculateChargingSpeedByPercent also reads it to decide whether it may change the title.
        /// </summary>
        int _currentChartIndex;
        /// <summary>
        /// Number of charts; the navigation methods wrap the index at this bound.
        /// </summary>
        const int _maxCharts = 7;
     
        /// <summary>
        /// Label text colour for the data markers of the bar and column charts.
        /// </summary>
        Color _chartMarker;
        /// <summary>
        /// Screen density factor; margins are written as multiples of it, e.g. 6*_dens, so they
        /// scale with the display.
        /// </summary>
        float _dens;

        SfChart _currentChart1;
        string _chartTitle;
        double _chartTitleFontSize;
        string _chartSubtitle;
        Thickness _chartPadding;
        bool _chartButtonsVisible;

        /// <summary>
        /// Comparison mode 0 to 3 for the usage comparison chart. LoadAllCharts resets it to 0, and
        /// the previous and next commands step it with wrap-around through Modulo.
        /// </summary>
        int _chartBatteryUsageComparisonCurrent;
        ObservableCollection<ChartDataPoint> _chartPowerSourceItems = new ObservableCollection<ChartDataPoint>();
        /// <summary>
        /// Starting pie palette in the order Battery, AC, USB, Wireless. CalculatePowerSourceChart
        /// replaces it with the colours of only the slices it adds, so that colour i stays paired
        /// with point i.
        /// </summary>
        ChartColorModel _chartColorsPowerSource = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#F2DB00"), Color.FromHex("#FF3333"), Color.FromHex("#0099FF"), Color.FromHex("#00CC66") } };
        ObservableCollection<ChartDataPoint> _chartBatteryDrainsItems = new ObservableCollection<ChartDataPoint>();
        ObservableCollection<ChartDataPoint> _chartBatteryUsageComparisonItems = new ObservableCollection<ChartDataPoint>();
        /// <summary>
        /// Set by CalculateBatteryUsageComparisonChart when either compared period has too little
        /// discharge time to give a rate.
        /// </summary>
        bool _chartBUCNoDataVisibilty;

        RelayCommand _chartBUCBtnPrev;
        RelayCommand _chartBUCBtnNext;

        ObservableCollection<ChartDataPoint> _chartDischargeByWeekdayItems = new ObservableCollection<ChartDataPoint>();
        ObservableCollection<ChartDataPoint> _chartSettingsInfluenceItems = new ObservableCollection<ChartDataPoint>();
        ObservableCollection<ChartDataPoint> _chartDischargeByHourItems = new ObservableCollection<ChartDataPoint>();

        ObservableCollection<ChartDataPoint> _chartChargingSpeedItems = new ObservableCollection<ChartDataPoint>();
        ObservableCollection<string> _chartChargingSpeedTypeOptions = new ObservableCollection<string>(_chartChargingSpeedTypes);
        /// <summary>
        /// Starts at 1, so the charging speed chart first shows AC charging.
        /// </summary>
        int _chartChargingSpeedTypeSelectedIndex=1;
        ObservableCollection<string> _chartChargingSpeedAxisTypeOptions = new ObservableCollection<string>(_chartChargingSpeedAxisTypes);
        /// <summary>
        /// Starts at 0, minutes per percent, which is why the axis title below starts as the
        /// minutes label.
        /// </summary>
        int _chartChargingSpeedAxisTypeSelectedIndex;
        string _chartChargingSpeedAxis2Title = AppResources.Minute2;
        bool _isChartChargingSpeedTypePickerVisible;
        Color _chartChargingSpeedColor;
        Color _chartChargingSpeedStrokeColor;

        bool _hintVisible;

        #endregion


        #region Constructors

        /// <summary>
        /// LoadAllCharts runs before the display values are read; the Calculate methods do not use
        /// _dens or _screenwidth, so this order is fine. An IDisplay implementation has to be
        /// registered with DependencyService for the last two lines.
        /// </summary>
        public ChartsViewModel()
		{
            _chartMarker = Color.FromHex("#DDDDDD");
            _chartTitleFontSize = 50;
            _chartPadding = new Thickness(0, 0, 0, 0);
            LoadAllCharts();

            _screenwidth = DependencyService.Get<IDisplay>().WidthDp;
            _dens = DependencyService.Get<IDisplay>().Density;
        }


        /// <summary>
        /// Shows the first chart and puts the index back to 0, so navigation starts from the power
        /// source chart. The data is not recalculated here; the collections keep whatever
        /// LoadAllCharts last produced.
        /// </summary>
        public void InitializaChartPage()
        {
            SetPowerSourceChart();
            _currentChartIndex = 0;
        }

        #endregion

        #region Public Properties 

        /// <summary>
        /// Assigning a page caches its chart area Grid. Clearing it sets CurrentChart1 to null,
        /// which also runs that setter's resets of title size, padding, buttons and picker.
        /// </summary>
        public Charts Page
        {
            get
            {
                return _page;
            }

            set
            {
                if (_page == value) return;
                _page = value;
                if (_page != null)
                {
                    // Expects the page Content to be a Grid with at least two children, the second
                    // being a Grid; otherwise the casts or the index throw here.
                    _chartView = (Grid) ((Grid) _page.Content).Children[1];
                }
                else
                {
                    CurrentChart1 = null;
                }
                RaisePropertyChanged("Page");
            }
        }

		/// <summary>
		/// Slides the chart area left by one screen width over 250 ms, swaps in the next chart
		/// while it is off screen, jumps it to the right edge and slides it back to 0. Animation
		/// errors are swallowed. If the slide-in fails, TranslationX is forced to 0 so the new
		/// chart is not left off screen. Because the method is async void, callers cannot await the
		/// animation.
		/// </summary>
		public async void NextChart()
		{
			try{
				_chartView.TranslateTo(-_screenwidth, 0, 250, Easing.CubicOut);	
				await _chartView.TranslateTo(-_screenwidth, 0, 250, Easing.CubicOut);
            	
			}catch{				
			}

			// Runs after the slide-out has finished, so the old chart is never seen being
			// replaced.
			NextChartInternal();

			// Puts the view past the right edge so that the new chart enters from the right.
			_chartView.TranslationX = _screenwidth;
			_chartView.TranslationX = _screenwidth;

			try{
				_chartView.TranslateTo(0, 0, 250, Easing.CubicOut);	
				await _chartView.TranslateTo(0, 0, 250, Easing.CubicOut);				
			}catch{
				_chartView.TranslationX = 0;
				_chartView.TranslationX = 0;
            }
        }

		/// <summary>
		/// Mirror of NextChart: slides right, shows the previous chart, then brings it in from the
		/// left edge.
		/// </summary>
		public async void PreviousChart()
		{
			try{
				_chartView.TranslateTo(_screenwidth, 0, 250, Easing.CubicOut);
				await _chartView.TranslateTo(_screenwidth, 0, 250, Easing.CubicOut);            	
			}catch{
			}

			PreviousChartInternal();

			// Puts the view past the left edge so that the previous chart enters from the left.
			_chartView.TranslationX = -_screenwidth;
			_chartView.TranslationX = -_screenwidth;

			try{
				_chartView.TranslateTo(0, 0, 250, Easing.CubicOut);	
				await _chartView.TranslateTo(0, 0, 250, Easing.CubicOut);				
			}catch{
				_chartView.TranslationX = 0;
				_chartView.TranslationX = 0;
            }
        }


		/// <summary>
		/// Wraps past the last chart: index 6 becomes 7, which is not below _maxCharts, so it
		/// returns to 0.
		/// </summary>
		private void NextChartInternal()
		{			
			_currentChartIndex++;
			if(_currentChartIndex>=_maxCharts)
			{
				_currentChartIndex = 0;
			}
            LoadChart();
		}

		/// <summary>
		/// Wraps below the first chart: index 0 becomes -1 and is set to 6.
		/// </summary>
		private void PreviousChartInternal()
		{
			_currentChartIndex--;
			if(_currentChartIndex<0)
			{
				_currentChartIndex = _maxCharts-1;
			}
            LoadChart();
        }

        /// <summary>
        /// Builds only the view for the current index; the bound collections already hold data from
        /// the last calculation. An analytics event is then sent with the English chart name
        /// whatever the UI language. An index outside 0 to 6 changes no chart and sends an empty
        /// name.
        /// </summary>
        private void LoadChart()
        {
			var chart="";

			switch(_currentChartIndex)
			{
	            case 0:
					chart="Power Source";
					SetPowerSourceChart();
					break;
				case 1:
					chart = "Battery Drain";
                    SetBatteryDrainChart();
					break;
				case 2:
					chart = "Battery Usage Comparison";
                    SetBatteryUsageComparisonChart();
					break;
				case 3:
					chart = "Discharge By Weekday";
                    SetDischargeByWeekdayChart();
                    break;
				case 4:
					chart = "Settings Influence";
                    SetSettingsInfluenceChart();
					break;
				case 5:
					chart = "Discharge By Hour";
                    SetDischargeByHourChart();
                    break;
				case 6:
					chart = "Charging Speed";
                    SetChargingSpeedChart();
                    break;
			}
			DependencyService.Get<Shared.Services.IAnalyticsManager>().SetEvent("Chart","Chart Select",chart);
		}



		/// <summary>
		/// Gives the description text for the charts whose Set method turns HintVisible on (indices
		/// 1, 2, 4 and 5). Every other index gets an empty string.
		/// </summary>
		public string GetChartHint()
		{
			switch(_currentChartIndex)
			{
				case 1:
                    return AppResources.ChartBatteryDrainsDesc;
				case 2:
                    return AppResources.ChartBatteryUsageComparisonDesc;
				case 4:
                    return AppResources.ChartSettingsInfluenceDesc;
				case 5:
                    return AppResources.ChartDischargeByHourDesc;
				default:
					return "";
            }
		}


        #region Charts

        /// <summary>
        /// Pie chart of how long the device spent on each power source. The inline ColorModel is
        /// replaced by the binding to ChartColorsPowerSource, so slice colours follow the palette
        /// computed together with the data. The data points hold fractions of 1, e.g. 0.34 for 34
        /// %.
        /// </summary>
        private void SetPowerSourceChart()
        {
            ChartTitle = AppResources.ChartPowerSourceHeader;
			var chart = new SfChart() { BackgroundColor = Color.Transparent, Legend = new ChartLegend { DockPosition = LegendPlacement.Bottom } };
			chart.Legend.LabelStyle.TextColor = Color.White;
			var pieSeries = new PieSeries()
			{
				ConnectorLineType = ConnectorLineType.Straight,
                DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended,
				DataMarker = new ChartDataMarker(),
				ColorModel = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#F2DB00"), Color.FromHex("#FF3333"), Color.FromHex("#0099FF"), Color.FromHex("#00CC66") } }
            };

            // Bindings use string property names with this view model as source. When a Calculate
            // method assigns a new collection and raises the change, the chart takes it up;
            // renaming a property breaks the binding without any error.
            pieSeries.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartPowerSourceItems", BindingMode.OneWay, source: this));
            pieSeries.SetBinding(ChartSeries.ColorModelProperty, new Binding("ChartColorsPowerSource", BindingMode.OneWay, source: this));
            

            pieSeries.DataMarker.LabelStyle.Margin = new Thickness(10, 10, 10, 10);
            pieSeries.DataMarker.LabelStyle.BorderColor = Color.White;
            pieSeries.DataMarker.LabelStyle.BorderThickness = 2;
            pieSeries.DataMarker.LabelStyle.TextColor = Color.FromHex("#343433");
            pieSeries.DataMarker.LabelStyle.LabelFormat = "0%";
            pieSeries.DataMarker.LabelContent = LabelContent.Percentage;
            pieSeries.DataMarker.LabelStyle.Font = Font.OfSize("sans-serif", 38);
			chart.Series.Add(pieSeries);
			

            // Assigned after ChartTitle because the CurrentChart1 setter resets the layout
            // properties, not the title; HintVisible is not among the reset values, so it is set
            // here.
            CurrentChart1 = chart;
            
            HintVisible = false;
        }

        /// <summary>
        /// Horizontal bars for the largest single battery drops, with each bar labelled by its
        /// start time. The value axis keeps its grid lines but hides its labels.
        /// </summary>
        private void SetBatteryDrainChart()
        {
            ChartTitle = AppResources.ChartBatteryDrainsHeader;
			var chart = new SfChart() { BackgroundColor = Color.Transparent };
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.PrimaryAxis.LabelStyle.Margin = new Thickness(0, 0, 6*_dens, 0);
            // The axis label format comes from the current culture: the AM/PM designator is
            // removed from the short time and a full month name is shortened. For example "h:mm
            // tt" and "MMMM d" become "h:mm " and "MMM d", stacked on two lines.
            var timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            timeFormat = timeFormat.Replace("tt", "");
            var dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
            dateFormat = dateFormat.Replace("MMMM", "MMM");
            chart.PrimaryAxis.LabelStyle.LabelFormat = timeFormat + Environment.NewLine + dateFormat;

            chart.SecondaryAxis = new NumericalAxis();
            chart.SecondaryAxis.MajorTickStyle.TickSize = 0;
            chart.SecondaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.SecondaryAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MajorGridLineStyle.StrokeWidth = 1;
            chart.SecondaryAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MinorGridLineStyle.StrokeWidth = 1;
            // Zero alpha in this ARGB colour, together with the size 1 font below, keeps the value
            // labels from being seen while the grid lines stay.
            chart.SecondaryAxis.LabelStyle.TextColor = Color.FromHex("#00fefefe");
            chart.SecondaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 1);
			chart.SecondaryAxis.PlotOffset = 10;

            chart.Series.Add(new BarSeries { StrokeWidth = 0, ColorModel = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#f15b28") } }, DataMarker = new ChartDataMarker { ShowLabel = true }, DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.OutsideEnd});
            // The values are fractions, so the "0.0%" format shows 0.12 as 12.0%.
            chart.Series[0].DataMarker.LabelStyle.LabelFormat = "0.0%";
            chart.Series[0].DataMarker.LabelStyle.TextColor = _chartMarker;
            chart.Series[0].DataMarker.LabelStyle.Font = Font.OfSize("sans-serif", 16);
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartBatteryDrainsItems", BindingMode.OneWay, source: this));

            CurrentChart1 = chart;
            HintVisible = true;
        }

        /// <summary>
        /// Two columns comparing the recent discharge rate with an earlier period. The subtitle is
        /// set after the title because the ChartTitle setter clears it.
        /// </summary>
        private void SetBatteryUsageComparisonChart()
        {
            ChartTitle = AppResources.ChartBatteryUsageComparisonHeader;
            ChartSubtitle = $"% / {AppResources.Hour1}";
			var chart = new SfChart()  { BackgroundColor = Color.Transparent } ;
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
           
            chart.SecondaryAxis = new NumericalAxis { IsVisible = false };
			chart.SecondaryAxis.PlotOffset = 10;

            chart.Series.Add(new ColumnSeries { StrokeWidth = 0, ColorModel = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#f15b28") } }, DataMarker = new ChartDataMarker { ShowLabel = true }, DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.OutsideEnd});
            chart.Series[0].DataMarker.LabelStyle.LabelFormat = "0.0%";
            chart.Series[0].DataMarker.LabelStyle.TextColor = _chartMarker;
            chart.Series[0].DataMarker.LabelStyle.Font = Font.OfSize("sans-serif", 16);
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartBatteryUsageComparisonItems", BindingMode.OneWay, source: this));
            
            CurrentChart1 = chart;

            // Set after CurrentChart1 because its setter resets padding and hides the buttons.
            // This is the one chart that shows the previous and next comparison buttons.
            ChartPadding = new Thickness(36, 0, 36, 0);
            ChartButtonsVisible = true;
            HintVisible = true;
        }

        /// <summary>
        /// Horizontal bars of the average discharge rate per weekday, as fractions shown with the
        /// "0.0%" format.
        /// </summary>
        private void SetDischargeByWeekdayChart()
        {
            ChartTitle = AppResources.ChartDischargeByWeekdayHeader;
            ChartSubtitle = $"% / {AppResources.Hour1}";
			var chart = new SfChart() { BackgroundColor = Color.Transparent };
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.PrimaryAxis.LabelStyle.Margin = new Thickness(0, 0, 6*_dens, 0);

            chart.SecondaryAxis = new NumericalAxis { IsVisible = false };
			chart.SecondaryAxis.PlotOffset = 10;

            chart.Series.Add(new BarSeries { StrokeWidth = 0, ColorModel = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#f15b28") } }, DataMarker = new ChartDataMarker { ShowLabel = true }, DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.OutsideEnd});
            chart.Series[0].DataMarker.LabelStyle.LabelFormat = "0.0%";
            chart.Series[0].DataMarker.LabelStyle.TextColor = _chartMarker;
            chart.Series[0].DataMarker.LabelStyle.Font = Font.OfSize("sans-serif", 16);
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartDischargeByWeekdayItems", BindingMode.OneWay, source: this));
            
            CurrentChart1 = chart;
            HintVisible = false;
        }

        /// <summary>
        /// Columns giving how much faster the battery drains with each setting on. Long setting
        /// names wrap between ticks instead of overlapping.
        /// </summary>
        private void SetSettingsInfluenceChart()
        {
            ChartTitle = AppResources.ChartSettingsInfluenceHeader;
            ChartSubtitle = $"% / {AppResources.Hour1}";
			var chart = new SfChart() { BackgroundColor = Color.Transparent };
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false, LabelPlacement = LabelPlacement.BetweenTicks, LabelsIntersectAction = AxisLabelsIntersectAction.Wrap };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.PrimaryAxis.LabelStyle.Margin = new Thickness(6*_dens,0, 6*_dens, 6*_dens);

            chart.SecondaryAxis = new NumericalAxis { IsVisible = false };
            chart.SecondaryAxis.PlotOffset = 10;
            chart.Series.Add(new ColumnSeries { StrokeWidth = 0, ColorModel = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = new List<Color> { Color.FromHex("#f15b28") } }, DataMarker = new ChartDataMarker { ShowLabel = true }, DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.OutsideEnd});
            chart.Series[0].DataMarker.LabelStyle.LabelFormat = "0.0%";
            chart.Series[0].DataMarker.LabelStyle.TextColor = _chartMarker;
            chart.Series[0].DataMarker.LabelStyle.Font = Font.OfSize("sans-serif", 16);
            chart.Series[0].DataMarker.LabelStyle.BackgroundColor= Color.Transparent;
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartSettingsInfluenceItems", BindingMode.OneWay, source: this));
            
            CurrentChart1 = chart;
            HintVisible = true;
        }

        /// <summary>
        /// Line of the average discharge rate for each hour of the day. Unlike the bar charts, the
        /// values here are not divided by 100, so the axis shows percent per hour directly. A
        /// trackball shows the value under the touch point.
        /// </summary>
        private void SetDischargeByHourChart()
        {
            ChartTitle = AppResources.ChartDischargeByHourHeader;
            ChartSubtitle = "";

            // HourlyChart is used here instead of a plain SfChart.
            var chart = new HourlyChart() { BackgroundColor = Color.Transparent };
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.PrimaryAxis.LabelStyle.Margin = new Thickness(0, 0, 12*_dens, 0);
			chart.PrimaryAxis.PlotOffset = 10;
			chart.PrimaryAxis.Title = new ChartAxisTitle { Text = AppResources.Hour1, TextColor = Color.FromHex("#fefefe"), Margin = new Thickness(0, 12 * _dens, 0, 0) };

			chart.SecondaryAxis = new NumericalAxis();
            chart.SecondaryAxis.MajorTickStyle.TickSize = 0;
            chart.SecondaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.SecondaryAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MajorGridLineStyle.StrokeWidth = 1;
            chart.SecondaryAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MinorGridLineStyle.StrokeWidth = 1;
            chart.SecondaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.SecondaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.SecondaryAxis.LabelStyle.Margin = new Thickness(0,6*_dens, 0, 6*_dens);
            chart.SecondaryAxis.PlotOffset = 10;
            // Shift moves the end labels inward so that they are not clipped at the plot edges.
            chart.SecondaryAxis.EdgeLabelsDrawingMode = Syncfusion.SfChart.XForms.EdgeLabelsDrawingMode.Shift;
            chart.SecondaryAxis.Title = new ChartAxisTitle { Text = $"% / {AppResources.Hour1}", TextColor = Color.FromHex("#fefefe"), Margin = new Thickness(0, 0, 12 * _dens, 0) };

            chart.Series.Add(new LineSeries { StrokeWidth = 3, Color = Color.FromHex("#F7E902") });
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartDischargeByHourItems", BindingMode.OneWay, source: this));

            var trackballLabelStyle = new ChartTrackballLabelStyle
            {
                Font = Font.OfSize("sans-serif", 20),
                Margin = new Thickness(6 * _dens),
                TextColor = Color.FromHex("#343433"),
                BorderThickness = 1 * _dens,
				BorderColor = Color.White
			};
			var lineStyle = new ChartLineStyle { StrokeWidth = 1, StrokeColor = Color.FromHex("#EEEEEE") };
			chart.ChartBehaviors.Add(new ChartTrackballBehavior { LabelStyle = trackballLabelStyle, LineStyle=lineStyle });

			CurrentChart1 = chart;
            HintVisible = true;
        }

        /// <summary>
        /// Area chart of the time per percent step or the rate at each battery level, for the
        /// source chosen in the picker. Fill, stroke and y-axis title are bound, so the picker
        /// recalculation restyles this chart without building it again.
        /// </summary>
        private void SetChargingSpeedChart()
        {
            // The title follows the selected source, as CalculateChargingSpeedByPercent sets it.
            ChartTitle = _chartChargingSpeedTypeSelectedIndex == 0 ? AppResources.StatsAverageDischargingRate.TrimEnd(AppResources.Colon.ToCharArray()).ToLower() : AppResources.StatsAverageChargingRate.ToLower();
            ChartSubtitle = "";

            var chart = new DischargeSpeedChart() { BackgroundColor = Color.Transparent };
            chart.PrimaryAxis = new CategoryAxis { ShowMajorGridLines = false };
            chart.PrimaryAxis.MajorTickStyle.TickSize = 0;
            chart.PrimaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.PrimaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.PrimaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
			chart.PrimaryAxis.LabelStyle.Margin = new Thickness(0, 0, 12*_dens, 0);
			chart.PrimaryAxis.PlotOffset = 10;
			chart.PrimaryAxis.Title = new ChartAxisTitle { Text = AppResources.Percent, TextColor = Color.FromHex("#fefefe"), Margin=new Thickness(0,12*_dens,0,0) };
			
			chart.SecondaryAxis = new NumericalAxis();
            chart.SecondaryAxis.MajorTickStyle.TickSize = 0;
            chart.SecondaryAxis.AxisLineStyle.StrokeWidth = 0;
            chart.SecondaryAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MajorGridLineStyle.StrokeWidth = 1;
            chart.SecondaryAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
            chart.SecondaryAxis.MinorGridLineStyle.StrokeWidth = 1;
            chart.SecondaryAxis.LabelStyle.TextColor = Color.FromHex("#fefefe");
            chart.SecondaryAxis.LabelStyle.Font = Font.OfSize("sans-serif-light", 16);
            chart.SecondaryAxis.LabelStyle.Margin = new Thickness(0,6*_dens, 0, 6*_dens);
            chart.SecondaryAxis.PlotOffset = 10;
            chart.SecondaryAxis.EdgeLabelsDrawingMode = Syncfusion.SfChart.XForms.EdgeLabelsDrawingMode.Shift;
			chart.SecondaryAxis.Title = new ChartAxisTitle { Text = AppResources.Minute2, TextColor = Color.FromHex("#fefefe"), Margin = new Thickness(0, 0, 12 * _dens, 0) };

			chart.Series.Add(new AreaSeries { StrokeWidth =2 });
            chart.Series[0].SetBinding(ChartSeries.ItemsSourceProperty, new Binding("ChartChargingSpeedItems", BindingMode.OneWay, source: this));
            // Fill and stroke come from the hex colour picked in CalculateChargingSpeedByPercent;
            // the fill is the same colour with a partial alpha prefix.
            chart.Series[0].SetBinding(ChartSeries.ColorProperty, new Binding("ChartChargingSpeedColor", BindingMode.OneWay, source: this));
            chart.Series[0].SetBinding(AreaSeries.StrokeColorProperty, new Binding("ChartChargingSpeedStrokeColor", BindingMode.OneWay, source: this));

            // Bound so that switching the axis picker between minutes and percent per hour
            // retitles the axis.
            chart.SecondaryAxis.Title.SetBinding(ChartAxisTitle.TextProperty, new Binding("ChartChargingSpeedAxis2Title", BindingMode.OneWay, source: this));

			var trackballLabelStyle = new ChartTrackballLabelStyle
			{
				Font = Font.OfSize("sans-serif", 20),
				Margin = new Thickness(6 * _dens),
				TextColor = Color.White,
				BorderThickness = 1,
				BorderColor = Color.FromHex("#EEEEEE"),
				BackgroundColor = Color.FromHex("#C8333333") 
			};
			var lineStyle = new ChartLineStyle { StrokeWidth = 1, StrokeColor = Color.FromHex("#EEEEEE") };
			chart.ChartBehaviors.Add(new ChartTrackballBehavior { LabelStyle = trackballLabelStyle, LineStyle = lineStyle });

			CurrentChart1 = chart;
            HintVisible = false;
            // Both set after CurrentChart1, whose setter hides the picker and sets the font size
            // back to 50.
            IsChartChargingSpeedTypePickerVisible = true;
            ChartTitleFontSize = 42;
		}
		
		#endregion

	

		/// <summary>
		/// Replacing the chart puts the layout back to its defaults: title size 50, padding 12 on
		/// the left and 24 on the right, comparison buttons and charging speed picker hidden. Set
		/// methods that need other values assign them afterwards. Assigning the chart already shown
		/// returns early and resets nothing.
		/// </summary>
		public SfChart CurrentChart1
        {
            get
            {
                return _currentChart1;
            }
            set
            {
                if(_currentChart1==value) return;
                _currentChart1=value;
                ChartTitleFontSize = 50;
                ChartPadding = new Thickness(12, 0, 24, 0);
				ChartButtonsVisible = false;
                IsChartChargingSpeedTypePickerVisible = false;
                
                RaisePropertyChanged("CurrentChart1");
            }
        } 

		/// <summary>
		/// A title change also clears the subtitle, so a subtitle has to be assigned after its
		/// title. If the title does not change, the old subtitle stays.
		/// </summary>
		public string ChartTitle
		{
            get
            {
                return _chartTitle;
            }
            set
            {
                if(_chartTitle==value) return;
				_chartTitle = value;
                ChartSubtitle = "";
                RaisePropertyChanged("ChartTitle");
            }
		}

        public double ChartTitleFontSize
        {
            get
            {
                return _chartTitleFontSize;
            }
            set
            {
                if(_chartTitleFontSize==value) return;
                _chartTitleFontSize=value;

                RaisePropertyChanged("ChartTitleFontSize");
            }
        }

        public string ChartSubtitle
        {
            get
            {
                return _chartSubtitle;
            }
            set
            {
                if(_chartSubtitle==value) return;
                _chartSubtitle=value;
                RaisePropertyChanged("ChartSubtitle");
            }
        }

        public Thickness ChartPadding
        {
            get
            {
                return _chartPadding;
            }
            set
            {
                if(_chartPadding==value) return;
                _chartPadding=value;

                RaisePropertyChanged("ChartPadding");
            }
        }

		public bool ChartButtonsVisible
		{
            get
            {
                return _chartButtonsVisible;
            }
            set
            {
                if(_chartButtonsVisible==value) return;
                _chartButtonsVisible=value;

                RaisePropertyChanged("ChartButtonsVisible");
            }
		}


        #region Charts Loading and Calculation

        /// <summary>
        /// Fills every chart collection in a fixed order and sets the comparison mode back to 0. An
        /// exception from any step is swallowed and the steps after it do not run, so their
        /// collections keep their earlier contents. For example, a null WholeLog passes
        /// CalculatePowerSourceChart's check but throws in CalculateBatteryDrainsChart.
        /// </summary>
        public void LoadAllCharts()
		{
			try{
                // No collection is nulled here: each calculation assigns a new one when it
                // succeeds.
                CalculatePowerSourceChart();
                CalculateBatteryDrainsChart();
                _chartBatteryUsageComparisonCurrent = 0;
                CalculateBatteryUsageComparisonChart(_chartBatteryUsageComparisonCurrent);
                CalculateDischargeByWeekday();
                CalculateSettingsInfluenceChart();
                CalculateDischargeByHour();
                // Uses the type currently picked, so recalculating everything keeps the user's
                // choice of power source.
                CalculateChargingSpeedByPercent(_chartChargingSpeedTypeSelectedIndex);
            }catch{

			}				
		}

		/// <summary>
		/// Adds up the time spent on each power source, turns the totals into whole percentages
		/// that add up to 100, and publishes one slice and one colour for each source with a
		/// nonzero share.
		/// </summary>
		public void CalculatePowerSourceChart()
		{

            // A new collection is assigned first, so an empty or missing log leaves the pie empty
            // rather than showing the old data.
            ChartPowerSourceItems = new ObservableCollection<ChartDataPoint>();

            if (LogHelper.WholeLog == null || LogHelper.WholeLog.Count == 0)
            {
                return;
            }

            
			// Only these four sources have keys. A PowerSource value in the log outside them makes
			// the += below throw KeyNotFoundException.
			var percents = new Dictionary<Services.PowerSource, TimeSpan>()
			{
				{Services.PowerSource.Battery,TimeSpan.Zero },
				{Services.PowerSource.AC,TimeSpan.Zero },
				{Services.PowerSource.USB,TimeSpan.Zero },
				{Services.PowerSource.Wireless,TimeSpan.Zero }
            };

			// lastItem marks the start of the current segment. A segment is closed and its
			// absolute duration credited when the percent rises while not charging, when the
			// percent falls or the source changes while charging, or when the source changes. The
			// last entry closes the final segment.
			LogItem lastItem = LogHelper.WholeLog[0];
			for (int i = 1; i < LogHelper.WholeLog.Count; i++)
			{
				// Not charging, yet the percent went up between the last two entries: the stretch
				// up to the previous entry counts for lastItem's source and a new segment starts
				// at entry i.
				if (!lastItem.IsCharging && lastItem.IsCharging == LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i-1].Percent < LogHelper.WholeLog[i].Percent)
				{
					percents[(Services.PowerSource)lastItem.PowerSource] += (lastItem.Time - LogHelper.WholeLog[i - 1].Time).Duration();
					lastItem = LogHelper.WholeLog[i];
				}
				else if (lastItem.IsCharging && lastItem.IsCharging==LogHelper.WholeLog[i].IsCharging && (LogHelper.WholeLog[i-1].Percent>LogHelper.WholeLog[i].Percent || LogHelper.WholeLog[i-1].PowerSource != LogHelper.WholeLog[i].PowerSource))
				{
					// While charging, the time is credited to the source of the previous entry,
					// because entry i may already be on a different source.
					percents[(Services.PowerSource)LogHelper.WholeLog[i - 1].PowerSource] += (lastItem.Time - LogHelper.WholeLog[i - 1].Time).Duration();
					lastItem = LogHelper.WholeLog[i];
				}
				else if (lastItem.PowerSource != LogHelper.WholeLog[i].PowerSource)
				{
					percents[(Services.PowerSource)lastItem.PowerSource] += (lastItem.Time - LogHelper.WholeLog[i - 1].Time).Duration();
					lastItem = LogHelper.WholeLog[i];
				}
				else if (lastItem.PowerSource == LogHelper.WholeLog[i].PowerSource && i == LogHelper.WholeLog.Count - 1)
				{
					// The last entry closes the final open segment and includes its own time,
					// since no later entry exists.
					percents[(Services.PowerSource)lastItem.PowerSource] += (lastItem.Time - LogHelper.WholeLog[i].Time).Duration();
				}
			}
			
			// Hours are used; after the normalisation below only the shares matter, so the unit
			// does not change the result.
			var batterySeconds = percents[Services.PowerSource.Battery].Duration().TotalHours;
			var acSeconds = percents[Services.PowerSource.AC].Duration().TotalHours;
			var usbSeconds = percents[Services.PowerSource.USB].Duration().TotalHours;
			var wirelessSeconds = percents[Services.PowerSource.Wireless].Duration().TotalHours;
			var secondsSum = batterySeconds + acSeconds + usbSeconds + wirelessSeconds;

            // No time recorded means nothing to chart; the collection stays empty and the palette
            // keeps its previous value.
            if (secondsSum == 0 || secondsSum == double.NaN) return;
			batterySeconds =100* batterySeconds / secondsSum;
			acSeconds =100* acSeconds / secondsSum;
            usbSeconds =100* usbSeconds / secondsSum;
            wirelessSeconds =100* wirelessSeconds / secondsSum;

            // Truncated shares. Their sum can fall below 100 by at most 3, because that shortfall
            // equals the sum of four fractional parts, each below 1.
            var dict = new Dictionary<Services.PowerSource, int>()
            {
                {Services.PowerSource.Battery,(int)batterySeconds },
                {Services.PowerSource.AC,(int)acSeconds },
                {Services.PowerSource.USB,(int)usbSeconds },
                {Services.PowerSource.Wireless,(int)wirelessSeconds }
            };

            var dif = new Dictionary<Services.PowerSource, double>()
            {
                {Services.PowerSource.Battery,(batterySeconds-dict[Services.PowerSource.Battery]) },
                {Services.PowerSource.AC,(acSeconds-dict[Services.PowerSource.AC])},
                {Services.PowerSource.USB,(usbSeconds-dict[Services.PowerSource.USB]) },
                {Services.PowerSource.Wireless,(wirelessSeconds-dict[Services.PowerSource.Wireless]) }
            };
            
			// Largest-remainder rounding: the sources with the biggest cut-off fractions get the
			// missing points first. For example, shares 33.6, 33.3, 33.1 and 0 truncate to 33, 33,
			// 33, 0 (sum 99), and Battery, having the largest remainder 0.6, is raised to 34. A
			// source with no remainder is never reached, since the shortfall is smaller than the
			// number of nonzero remainders.
			var ord = from entry in dif orderby entry.Value descending select entry;
			var sum = dict[Services.PowerSource.Battery] + dict[Services.PowerSource.AC] + dict[Services.PowerSource.USB] + dict[Services.PowerSource.Wireless];
			var count = 0;
			while (sum<100 && count < ord.Count())
			{
				dict[ord.Skip(count++).First().Key] += 1;
                sum = dict[Services.PowerSource.Battery] + dict[Services.PowerSource.AC] + dict[Services.PowerSource.USB] + dict[Services.PowerSource.Wireless];
			}

            // Points and colours are added in the same fixed order and only for nonzero shares, so
            // palette entry i stays paired with slice i. Each value is the whole percent divided
            // by 100, e.g. 34 becomes 0.34.
            if(sum!=0)
            {
                var customBrushes = new List<Color>();
                if (dict[Services.PowerSource.Battery] > 0)
                {
                    ChartPowerSourceItems.Add(new ChartDataPoint(AppResources.ChartPowerSourceBattery.Substring(0, 1).ToUpper() + AppResources.ChartPowerSourceBattery.Substring(1), dict[Services.PowerSource.Battery] / 100.0));
                    customBrushes.Add(Color.FromHex("#F2DB00"));
                }                
                if (dict[Services.PowerSource.AC] > 0)
                {
                    ChartPowerSourceItems.Add(new ChartDataPoint(AppResources.ChargingAC.TrimEnd(AppResources.Colon.ToCharArray()), dict[Services.PowerSource.AC] / 100.0));
                    customBrushes.Add(Color.FromHex("#FF3333"));
                }
                if (dict[Services.PowerSource.USB] > 0)
                {
                    ChartPowerSourceItems.Add(new ChartDataPoint(AppResources.ChargingUSB.TrimEnd(AppResources.Colon.ToCharArray()), dict[Services.PowerSource.USB] / 100.0));
                    customBrushes.Add(Color.FromHex("#0099FF"));
                }
                if (dict[Services.PowerSource.Wireless] > 0)
                {
                    ChartPowerSourceItems.Add(new ChartDataPoint(AppResources.ChargingWireless.TrimEnd(AppResources.Colon.ToCharArray()), dict[Services.PowerSource.Wireless] / 100.0));
                    customBrushes.Add(Color.FromHex("#00CC66"));
                }
                ChartColorsPowerSource = new ChartColorModel { Palette = ChartColorPalette.Custom, CustomBrushes = customBrushes };
			}
		}

		/// <summary>
		/// Finds discharge windows and records, for each, the percent lost, its start time and the
		/// log index where it starts. The windows are then merged, sorted, and the five biggest are
		/// published as bars.
		/// </summary>
		public void CalculateBatteryDrainsChart()
		{
			LogItem referenceItem = null;
			var list = new List<Tuple<int,DateTime,int>>();			
			int referenceIndex = 0;
			for (int i = 0; i < LogHelper.WholeLog.Count; i++)
			{
				// The first entry not charging opens a window. Charging entries with no open
				// window are skipped by the final else.
				if (referenceItem == null && !LogHelper.WholeLog[i].IsCharging)
				{
					referenceItem = LogHelper.WholeLog[i];
					referenceIndex = i;
					continue;
				}
				else if (referenceItem != null && LogHelper.WholeLog[i].IsCharging)
				{
					// Charging starts: the window ends at the previous entry and is kept only if
					// it lasted at least 20 minutes.
					var item = LogHelper.WholeLog[i - 1];
					var dif = item.Time - referenceItem.Time;
					if (dif.Duration().TotalMinutes >= 20)
					{
						list.Add(new Tuple<int, DateTime, int>(referenceItem.Percent - item.Percent, referenceItem.Time, referenceIndex));
					}					
					referenceItem = null;
					continue;
				}
				else if (referenceItem != null && !LogHelper.WholeLog[i].IsCharging && i == LogHelper.WholeLog.Count - 1)
				{
					var item = LogHelper.WholeLog[i];
					var dif = item.Time - referenceItem.Time;
					if (dif.Duration().TotalMinutes >= 20)
					{
						list.Add(new Tuple<int, DateTime, int>(referenceItem.Percent - item.Percent, referenceItem.Time, referenceIndex));
					}					
					referenceItem = null;
					continue;
				}
				else if(referenceItem!=null && !LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].Percent>referenceItem.Percent)
				{
					var item = LogHelper.WholeLog[i - 1];
					var dif = item.Time - referenceItem.Time;
					if (dif.Duration().TotalMinutes >= 20)
					{
						list.Add(new Tuple<int, DateTime, int>(referenceItem.Percent - item.Percent, referenceItem.Time, referenceIndex));
					}					
					referenceItem = LogHelper.WholeLog[i];
					referenceIndex = i;
					continue;
				}
				else if (referenceItem != null && !LogHelper.WholeLog[i].IsCharging && (LogHelper.WholeLog[i].Time - referenceItem.Time).Duration().TotalMinutes >= 20)
				{
                    if ((LogHelper.WholeLog[i].Time - referenceItem.Time).Duration().TotalMinutes <= 60)
                    {
                        var item = LogHelper.WholeLog[i];
                        list.Add(new Tuple<int, DateTime, int>(referenceItem.Percent - item.Percent, referenceItem.Time, referenceIndex));
                    }
					referenceItem = LogHelper.WholeLog[i];
					referenceIndex = i;
					continue;
				}
				else
				{
					continue;
				}
			}

			// merge consecutive large drains that come from jumps in the log
			var newlist = new List<Tuple<int,DateTime,int>>();
			if (list.Count > 0)
			{
				newlist.Add(list[0]);
				var jumpcount = 0;
				for (int i = 1; i < list.Count; i++)
				{
					// Two neighbouring windows of at least 3 % each whose start indices differ by
					// 1 each cover a single log step, and they are joined into one bar. jumpcount
					// allows at most two joins in a row. For example, drops 5, 4, 6 and 3 starting
					// at indices 10 to 13 become 15 % at index 10's time, then 3 % on its own.
					if (list[i-1].Item1>=3 && list[i].Item1>=3 && list[i].Item3 == list[i - 1].Item3 + 1 && jumpcount < 2)
					{
                        // The joined entry keeps the first window's start time and index. The next
                        // comparison still looks at the unmerged list[i], not at the summed value.
                        newlist[newlist.Count - 1] = new Tuple<int, DateTime, int>(newlist[newlist.Count - 1].Item1 + list[i].Item1, newlist[newlist.Count - 1].Item2, newlist[newlist.Count - 1].Item3);
						jumpcount++;
					}
					else
					{
						newlist.Add(list[i]);
						jumpcount = 0;
					}
				}
			}			
			
			// Sorted by drop, largest first.
			var finalList = newlist.OrderByDescending(s => s.Item1).ToList();

            ChartBatteryDrainsItems = new ObservableCollection<ChartDataPoint>();            
			// Takes up to the first five entries; zero drops are skipped but still count towards
			// the five. Inserting at index 0 reverses the order, so the largest drop ends up last
			// in the collection. Values are divided by 100, e.g. 12 % becomes 0.12.
			for (int i = 0; i < 5 && i<finalList.Count; i++)
			{
                if (finalList[i].Item1==0)
                {
                   continue;
                }
				ChartBatteryDrainsItems.Insert(0,new ChartDataPoint(finalList[i].Item2, finalList[i].Item1 / 100.0));
			}
		}
		
		/// <summary>
		/// comparison selects the periods: 0 last hour, 1 last 4 hours, 2 today against yesterday, 3 last
		/// 7 days against the 7 before. greyData and greenData are not read here.
		/// </summary>
		public void CalculateBatteryUsageComparisonChart(int comparison, double greyData=-2,double greenData=-2)
		{
			// now is read once so that both periods are measured from the same instant.
			var now = DateTime.Now;
			ChartBatteryUsageComparisonItems = new ObservableCollection<ChartDataPoint>();
			var firstPoint = 0.0;
            var secondPoint=0.0;
			var firstText = "";
            var secondText="";

			//0  -hour
			//1  -4hours
			//2 -today
			//3 -7days
			switch (comparison) {
				// Last 70 minutes against 131 to 61 minutes ago; the two periods share 9 minutes.
				case 0:
                        firstPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(70)), now);
                        secondPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(131)), now.Subtract(TimeSpan.FromMinutes(61)));
						firstText = AppResources.ChartBatteryUsageComparisonLHour;
						secondText = AppResources.ChartBatteryUsageComparisonPHour;
					break;
				case 1:
                        firstPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(240)), now);
                        secondPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(481)), now.Subtract(TimeSpan.FromMinutes(241)));
                        firstText = AppResources.ChartBatteryUsageComparisonL4Hour;
						secondText = AppResources.ChartBatteryUsageComparisonP4Hour;
					break;
				case 2:
                        // Subtracting the time of day gives today's midnight. At 14:30 this
                        // compares 00:00 to 14:30 today with 00:00 to 23:59 yesterday.
                        firstPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes)), now);
                        secondPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes + 1440)), now.Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes + 1)));
                        firstText = AppResources.ChartBatteryUsageComparisonToday;
						secondText = AppResources.ChartBatteryUsageComparisonYesterday;
					break;
				case 3:
                        // From midnight six days ago until now, which is seven calendar days
                        // including today, against the seven days before, ending one minute before
                        // the first period starts.
                        firstPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromDays(6)).Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes)), now);
                        secondPoint = BatteryDischargingRateByDate(now.Subtract(TimeSpan.FromDays(13)).Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes)), now.Subtract(TimeSpan.FromDays(6)).Subtract(TimeSpan.FromMinutes(now.TimeOfDay.TotalMinutes+1)));
                        firstText = AppResources.ChartBatteryUsageComparisonL7Days;
						secondText = AppResources.ChartBatteryUsageComparisonP7Days;
					break;
				// Any other mode leaves both rates at 0 and both labels empty, so two empty zero
				// columns are shown.
				default:
					break;
            }

            // -1 comes from BatteryDischargingRateByDate when a period holds under a quarter hour
            // of discharge. The collection was already replaced above, so the chart is cleared and
            // the no-data flag is shown.
            if (firstPoint == -1 || secondPoint == -1)
            {
                ChartBUCNoDataVisibilty = true;
                return;
            }
            ChartBUCNoDataVisibilty = false;

            // Rounded to one decimal and then turned into a fraction, e.g. 2.345 %/h becomes 2.3
            // and then 0.023, shown as 2.3%.
            ChartBatteryUsageComparisonItems.Add(new ChartDataPoint(firstText, Math.Round(firstPoint, 1) / 100.0));
            ChartBatteryUsageComparisonItems.Add(new ChartDataPoint(secondText, Math.Round(secondPoint, 1) /100.0));
        }

        /// <summary>
        /// Returns the discharge rate in percent per hour over the time the device was not charging
        /// between the two dates, or -1 when that time totals under 0.25 hours. It expects WholeLog
        /// in time order, because it stops at the first entry after endDate.
        /// </summary>
        private double BatteryDischargingRateByDate(DateTime startDate,DateTime endDate)
        {
            LogItem lastItem = null;
			var list = new List<Tuple<int,double>>();
			for (int i = 0; i < LogHelper.WholeLog.Count; i++)
			{
				if (LogHelper.WholeLog[i].Time < startDate)
				{
					continue;
				}
				if (LogHelper.WholeLog[i].Time > endDate)
				{
					// Passing endDate closes an open segment at the last entry inside the range,
					// unless that entry is the segment's own start.
					if (lastItem != null)
					{
						var item = LogHelper.WholeLog[i - 1];
						if (lastItem.Time >= item.Time)
						{
							break;
						}
						list.Add(new Tuple<int, double>(lastItem.Percent - item.Percent, ( item.Time - (lastItem.Time)).Duration().TotalHours));
					}					
					break;
				}
                // The first entry in range that is not charging opens a segment.
                if (lastItem == null && !LogHelper.WholeLog[i].IsCharging)
                {
                    lastItem = LogHelper.WholeLog[i];
                }
                else if (lastItem != null && LogHelper.WholeLog[i].IsCharging)
				{
					// Charging begins: the segment ends at the previous entry. A segment whose
					// start and end share a time is dropped, since it would divide by zero hours
					// below.
					var item = LogHelper.WholeLog[i - 1];
                    if (lastItem.Time != item.Time)
                    {
                        list.Add(new Tuple<int, double>(lastItem.Percent - item.Percent, (item.Time - (lastItem.Time)).Duration().TotalHours));
                    }					
					lastItem = null;
					continue;
				}
				else if (lastItem != null && !LogHelper.WholeLog[i].IsCharging && i == LogHelper.WholeLog.Count - 1)
				{
					var item = LogHelper.WholeLog[i];
                    list.Add(new Tuple<int, double>(lastItem.Percent - item.Percent, (item.Time - (lastItem.Time)).Duration().TotalHours));
					lastItem = null;
					continue;
				}
				else if (lastItem != null && !LogHelper.WholeLog[i].IsCharging && LogHelper.WholeLog[i].Percent>lastItem.Percent)
				{
					var item = LogHelper.WholeLog[i - 1];
                    if (lastItem.Time != item.Time)
                    {
                        list.Add(new Tuple<int, double>(lastItem.Percent - item.Percent, (item.Time - (lastItem.Time)).Duration().TotalHours));
                    }					
					lastItem = null;
					continue;
				}
			}

			var sumTime = list.Sum(s => s.Item2);
            // 6.0 / 24 hours is 15 minutes of measured discharge; less than that gives -1 instead
            // of a rate.
            if (sumTime < (6.0 / 24))
            {
                return -1;
            }
			var averagePercent = 0.0;
            

			foreach (var item in list)
			{
				// Each segment's rate is weighted by its share of the time, which comes down to
				// total percent lost divided by total hours. For example, (3 %, 1 h) and (6 %, 2
				// h) give 9 / 3 = 3 %/h.
				averagePercent += item.Item1 / item.Item2 * (item.Item2/sumTime);
			}
			return averagePercent;
        }

        /// <summary>
        /// Works out one discharge rate per calendar day in the log and averages those rates for
        /// each weekday. Each day scans the whole log again, so the cost grows with days times
        /// entries.
        /// </summary>
        private void CalculateDischargeByWeekday()
		{
            ChartDischargeByWeekdayItems = new ObservableCollection<ChartDataPoint>();
			var daysLists = new List<Tuple<string, int, double>>();
			for (int i = 0; i < 7; i++)
			{
                // Index 0 of AbbreviatedDayNames is Sunday, as is (int)DayOfWeek.Sunday, so bucket
                // i is both named and filled for weekday i.
                daysLists.Add(new Tuple<string, int, double>(DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[i], 0, 0));
			}

			var lastDate = new DateTime();

			for (int i = 0; i < LogHelper.WholeLog.Count; i++)
			{
				// Only the first entry of each calendar day starts a calculation; later entries of
				// the same day, compared with the previous entry's date, are skipped.
				if (LogHelper.WholeLog[i].Time.Year == lastDate.Year)
				{
					if (LogHelper.WholeLog[i].Time.DayOfYear == lastDate.DayOfYear)
					{
						continue;
					}
				}

				var day = (int)LogHelper.WholeLog[i].Time.DayOfWeek;
				var startDate = new DateTime(LogHelper.WholeLog[i].Time.Year, LogHelper.WholeLog[i].Time.Month, LogHelper.WholeLog[i].Time.Day, 0, 0, 0);
                // Adding 86399 seconds covers the day from 00:00:00 to 23:59:59.
                var speed = BatteryDischargingRateByDate(startDate, startDate.AddSeconds(86399));

                // Only positive rates count, so days that gave -1 for too little data, or 0, do
                // not lower the average.
                if (speed > 0 && !double.IsNaN(speed))
                {
                    daysLists[day] = new Tuple<string, int, double>(daysLists[day].Item1, daysLists[day].Item2 + 1, daysLists[day].Item3 + speed);
                }
				lastDate = LogHelper.WholeLog[i].Time;
			}

			// Buckets are added from index 6 down to 0, so the chart lists Saturday first and
			// Sunday last.
			for (int i = daysLists.Count - 1; i >= 0; i--)
			{
                // Average of the daily rates, rounded to two decimals, then turned into a
                // fraction. Two Mondays at 2.5 and 3.1 %/h give 2.8 and then 0.028. A weekday with
                // no counted day gets 0.
                var finalSpeed = Math.Round(daysLists[i].Item2 == 0 ? 0.0 : daysLists[i].Item3 / daysLists[i].Item2,2);
                ChartDischargeByWeekdayItems.Add(new ChartDataPoint(daysLists[i].Item1, finalSpeed/100.0));
			}
		}

		/// <summary>
		/// One column per setting, in the same order as the labels; each value is how much faster
		/// the battery drains with the setting on than off.
		/// </summary>
		private void CalculateSettingsInfluenceChart()
		{
            ChartSettingsInfluenceItems = new ObservableCollection<ChartDataPoint>();
			// The names are read by reflection from LogItem, so each has to be a bool property
			// there. A missing property makes GetRuntimeProperty return null and the GetValue call
			// throw.
			var wifiSpeed = CalculateSettingInfluence("WifiOn");
			var cellularSpeed = CalculateSettingInfluence("CellularOn");
			var locationSpeed = CalculateSettingInfluence("LocationOn");
			var bluetoothSpeed = CalculateSettingInfluence("BluetoothOn");
			var musicSpeed = CalculateSettingInfluence("MusicOn");

			ChartSettingsInfluenceItems.Add(new ChartDataPoint(AppResources.ShortcutWifi, wifiSpeed));
			ChartSettingsInfluenceItems.Add(new ChartDataPoint(AppResources.ShortcutDataConnection, cellularSpeed));
			ChartSettingsInfluenceItems.Add(new ChartDataPoint(AppResources.ShortcutLocationServices, locationSpeed));
            ChartSettingsInfluenceItems.Add(new ChartDataPoint(AppResources.ShortcutBluetooth, bluetoothSpeed));
            ChartSettingsInfluenceItems.Add(new ChartDataPoint(AppResources.MusicForChart1, musicSpeed));
		}
		
		/// <summary>
		/// Splits the log into discharge runs with the setting on and runs with it off, and returns
		/// the difference of their average rates as a fraction, or 0 when the on rate is not
		/// higher.
		/// </summary>
		private double CalculateSettingInfluence(string propertyName)
		{
			LogItem itemOn = null;
			LogItem itemOff = null;
			var listOff = new List<Tuple<double,int>>();
			var listOn = new List<Tuple<double,int>>();

			// The loop stops before the last entry; the second-to-last index closes any open run.
			for (int i = 0; i < LogHelper.WholeLog.Count - 1; i++)
			{
				var setting = (bool)typeof(LogItem).GetRuntimeProperty(propertyName).GetValue(LogHelper.WholeLog[i]);
				// A run opens only at an entry that is not charging and only while no run is open.
				// It becomes an on run or an off run depending on the setting.
				if (!LogHelper.WholeLog[i].IsCharging && itemOn==null && itemOff==null)
				{
					if (setting && itemOn==null)
					{
						itemOn = LogHelper.WholeLog[i];
						continue;
					}
					else if (!setting && itemOff==null)
					{
						itemOff = LogHelper.WholeLog[i];
						continue;
					}
				}


				if (itemOn != null)
				{
					// An on run ends when charging starts, when the setting turns off, or at the
					// second-to-last entry. Its end point is the previous entry, so the entry that
					// ends it is not counted. That entry does not open a new run either; the next
					// iteration can.
					if (LogHelper.WholeLog[i].IsCharging || (!LogHelper.WholeLog[i].IsCharging && !setting) || i == LogHelper.WholeLog.Count - 2)
					{
						LogItem itemNext = LogHelper.WholeLog[i - 1];
                        double tot = itemNext.Time.Subtract(itemOn.Time).TotalHours;
                        int perc = itemNext.Percent - itemOn.Percent;
                        // Kept only when the percent did not rise and time passed, so perc is 0 or
                        // negative.
                        if (perc <= 0 && tot>0)
                        {
                            listOn.Add(new Tuple<double, int>(tot, perc));
                        }					
						itemOn = null;
						continue;
					}
				}

				if (itemOff != null)
				{
					// Same rules for an off run, ended when the setting turns on.
					if (LogHelper.WholeLog[i].IsCharging || (!LogHelper.WholeLog[i].IsCharging && setting) || i == LogHelper.WholeLog.Count - 2)
					{
						LogItem itemNext = LogHelper.WholeLog[i - 1];
                        double tot = itemNext.Time.Subtract(itemOff.Time).TotalHours;
						int perc = itemNext.Percent - itemOff.Percent;
                        if (perc <= 0 && tot>0)
                        {
                            listOff.Add(new Tuple<double, int>(tot, perc));
                        }
						itemOff = null;
					}
				}
			}

            // Rate is total percent lost over total hours. Off runs of -4 % in 2 h give 2 %/h; on
            // runs of -9 % in 3 h give 3 %/h; the difference 1 becomes 0.01 after rounding and
            // division. With either list empty the division gives NaN, and 0 is returned.
            var off = -listOff.Sum(s => s.Item2) / listOff.Sum(s => s.Item1);
            var on = -listOn.Sum(s => s.Item2) / listOn.Sum(s => s.Item1);

            var final = on - off;
            if(double.IsNaN(final) || final<=0)
            {
                return 0;
            }

            return Math.Round(final, 2) / 100.0;
        }
		
		/// <summary>
		/// Builds the average discharge rate for each hour of the day, 0 to 23. The rates come from
		/// consecutive entries that are not charging, and each is weighted by the minutes it covers
		/// in that hour.
		/// </summary>
		private void CalculateDischargeByHour()
		{
			var dict = new Dictionary<int, List<Tuple<double,double>>>();

			for (int i = 0; i < 24; i++)
			{
				dict[i] = new List<Tuple<double, double>>();
			}

			LogItem item = null;
			for (int i = 0; i < LogHelper.WholeLog.Count; i++)
			{
				// The first entry that is not charging becomes the anchor; charging entries clear
				// it further down.
				if(item==null && !LogHelper.WholeLog[i].IsCharging)
				{
					item = LogHelper.WholeLog[i];
				}else if(item!=null && !LogHelper.WholeLog[i].IsCharging)
				{
					// A positive difference means the battery dropped since the anchor. When the
					// percent stays the same, the anchor is kept, so the rate covers the whole
					// time since the last change.
					var percDif = item.Percent - LogHelper.WholeLog[i].Percent;
					if (percDif > 0)
					{
						var timeDif = item.Time.Subtract(LogHelper.WholeLog[i].Time).Duration();
						// Pairs under 30 seconds or 24 hours and over are not recorded, but the
						// anchor still moves to the current entry.
						if (timeDif.TotalHours < 24 && timeDif.TotalMinutes >= 0.5)
						{
							// Percent per hour from the drop and the minutes, e.g. 2 % in 40
							// minutes gives 3 %/h.
							var minSpeed = 60.0 * percDif / (timeDif.TotalMinutes);
							if (item.Time.TimeOfDay.Hours == LogHelper.WholeLog[i].Time.TimeOfDay.Hours)
							{
                                dict[item.Time.TimeOfDay.Hours].Add(new Tuple<double,double>(minSpeed,timeDif.TotalMinutes));
							}
							else
							{								
								// A drop spanning several clock hours gives the same rate to each
								// hour it touches, weighted by minutes. For 10:40 to 12:15 that is
								// hour 10 for 20 minutes, hour 11 for 60 and hour 12 for 15. Hours
								// with under one minute, such as an end at exactly 12:00, are left
								// out.
								var loopStart = new DateTime(item.Time.Year,item.Time.Month,item.Time.Day,item.Time.TimeOfDay.Hours,0,0);
								
								while (loopStart <= LogHelper.WholeLog[i].Time)
								{
									int minutesInTheHour = 60;
									if (loopStart.TimeOfDay.Hours == item.Time.TimeOfDay.Hours)
									{
										minutesInTheHour = 60 - item.Time.TimeOfDay.Minutes;
									}										
									else if (loopStart.TimeOfDay.Hours == LogHelper.WholeLog[i].Time.TimeOfDay.Hours)
									{
										minutesInTheHour = LogHelper.WholeLog[i].Time.TimeOfDay.Minutes;
									}
									if (minutesInTheHour >= 1)
									{										
										dict[loopStart.TimeOfDay.Hours].Add(new Tuple<double, double>(minSpeed,minutesInTheHour));
									}
									loopStart=loopStart.AddHours(1);
								}
							}
						}
                        item = LogHelper.WholeLog[i];
                    }
					else if (percDif < 0)
					{
						item = LogHelper.WholeLog[i];
					}
				}
				else if (item != null && LogHelper.WholeLog[i].IsCharging)
				{
					item = null;
					continue;
				}
			}

            // Weighted mean per hour: the sum of rate times minutes over total minutes. For
            // example, (3 %/h, 20 min) and (6 %/h, 40 min) give 5. An empty hour has nothing to
            // add and shows 0. Negative results clamp to 0.
            ChartDischargeByHourItems = new ObservableCollection<ChartDataPoint>();
			foreach (var interval in dict)
			{
				var sum = interval.Value.Sum(x => x.Item2);
				var avg = 0.0;
				foreach (var item2 in interval.Value)
				{
					avg += (item2.Item1)*(item2.Item2) / sum;
				}

				var avgFinal = avg < 0 ? 0 : Math.Round(avg, 1);
                ChartDischargeByHourItems.Add(new ChartDataPoint(interval.Key, avgFinal));
			}

		}

		/// <summary>
		/// type 0 measures discharge while on battery. Types 1 to 3 measure charging on AC, USB or
		/// wireless. Key 101 collects the time from 100% until ChargingState changes to Full.
		/// </summary>
		private void CalculateChargingSpeedByPercent(int type)
		{
			// Colour is hex without the hash, so it can be reused with an alpha prefix for the
			// fill and opaque for the stroke. A type outside 0 to 3 leaves it empty and power at
			// Battery.
			var color = "";
			var power = BatteryStatusXamarin.Services.PowerSource.Battery;

			// ChartTitle is shared by every chart, so it is changed only while the charging speed
			// chart is shown. SetChargingSpeedChart sets the same title itself when the chart is
			// first opened.
			if(_currentChartIndex==6)
			{
				ChartTitle = AppResources.StatsAverageChargingRate.ToLower();
			}

            switch (type)
            {
                case 0:
                    power=(BatteryStatusXamarin.Services.PowerSource.Battery);
					color="F2DB00";
					if(_currentChartIndex==6)
					{						
						ChartTitle = AppResources.StatsAverageDischargingRate.TrimEnd(AppResources.Colon.ToCharArray()).ToLower();
					}
					break;
				case 1:
					power=BatteryStatusXamarin.Services.PowerSource.AC;
					color="FF3333";
					break;
				case 2:
					power=BatteryStatusXamarin.Services.PowerSource.USB;
					color="0099FF";
					break;
				case 3:
					power=BatteryStatusXamarin.Services.PowerSource.Wireless;
					color="00CC66";
					break;
            }

            ChartChargingSpeedColor = Color.FromHex("#78" + color);
            ChartChargingSpeedStrokeColor = Color.FromHex("#" + color);

            // Keys 0 to 100 are the battery level reached, and 101 is reaching the full state.
            // Each value holds the total minutes and the number of samples.
            var dict = new Dictionary<int, Tuple<double,int>>();

			for (int i = 0; i <= 101; i++)
			{
				dict[i] = new Tuple<double,int>(0,0);
			}
            LogItem item = null;
            LogItem discharingItem = null;
			for (int i = 0; i < LogHelper.WholeLog.Count; i++)
			{
				// Charging branch: used only for the AC, USB or wireless type and only for entries
				// charging on that source. Any other entry clears item (the else below), so an
				// interruption or a change of source restarts measuring.
				if (LogHelper.WholeLog[i].IsCharging && power!=Services.PowerSource.Battery && LogHelper.WholeLog[i].PowerSource==(int)power)
				{
					if (item == null)
					{
						item = LogHelper.WholeLog[i];
						continue;
					}
					
					var percDif = LogHelper.WholeLog[i].Percent-item.Percent;
					// A 99 to 100 step that also changes ChargingState to Full adds a count to 101
					// with no minutes. The 100% step itself is still recorded below.
					if(item.Percent==99 && LogHelper.WholeLog[i].Percent==100 && item.ChargingState!=(int)Services.ChargingState.Full && LogHelper.WholeLog[i].ChargingState==(int)Services.ChargingState.Full)
					{
						dict[101]=new Tuple<double, int>(dict[101].Item1+0,dict[101].Item2+1);
					}
					// The minutes taken to reach the new level are credited to that level. For
					// example, 41 % at 10:00 then 43 % at 10:06 adds 6 minutes and one sample to
					// bucket 43. Gaps under 30 seconds or 24 hours and over are skipped, but the
					// anchor still moves.
					if (percDif > 0)
					{						
						var timeDif = LogHelper.WholeLog[i].Time.Subtract(item.Time);                        
						if (timeDif.TotalMinutes >= 0.5 && timeDif.TotalHours<24)
						{							
							dict[LogHelper.WholeLog[i].Percent]=new Tuple<double, int>(dict[LogHelper.WholeLog[i].Percent].Item1+timeDif.TotalMinutes,dict[LogHelper.WholeLog[i].Percent].Item2+1);
						}
						item=LogHelper.WholeLog[i];
					}
					else if(percDif==0 && item.Percent==100 && LogHelper.WholeLog[i].Percent==100 && item.ChargingState!=(int)Services.ChargingState.Full && LogHelper.WholeLog[i].ChargingState==(int)Services.ChargingState.Full)
					{
						var timeDif = LogHelper.WholeLog[i].Time.Subtract(item.Time);
						if (timeDif.TotalMinutes >= 0.5 && timeDif.TotalHours < 24)
						{
							dict[101]=new Tuple<double, int>(dict[101].Item1+timeDif.TotalMinutes,dict[101].Item2+1);
						}
						item=LogHelper.WholeLog[i];
					}
					else if (percDif < 0)
					{
						item = LogHelper.WholeLog[i];
					}
				}
				else
				{
					item = null;
				}



				// Discharging branch for type 0, the mirror of the above: the minutes to drop to a
				// level go to that level. For example, 80 % at 9:00 then 79 % at 9:12 adds 12
				// minutes to bucket 79.
				if (!LogHelper.WholeLog[i].IsCharging && power == Services.PowerSource.Battery && LogHelper.WholeLog[i].PowerSource==(int)power)
				{
					if (discharingItem == null)
					{
						discharingItem = LogHelper.WholeLog[i];
						continue;
					}

					var percDif = LogHelper.WholeLog[i].Percent - discharingItem.Percent;
					if (percDif < 0)
					{
						var timeDif = LogHelper.WholeLog[i].Time.Subtract(discharingItem.Time);
						if (timeDif.TotalMinutes >= 0.5 && timeDif.TotalHours < 24)
						{
							dict[LogHelper.WholeLog[i].Percent] = new Tuple<double, int>(dict[LogHelper.WholeLog[i].Percent].Item1 + timeDif.TotalMinutes, dict[LogHelper.WholeLog[i].Percent].Item2 + 1);
						}
						discharingItem = LogHelper.WholeLog[i];
					}
					else if (percDif > 0)
					{
						discharingItem = LogHelper.WholeLog[i];
					}
				}
				else
				{
					discharingItem = null;
				}
			}

			var results = new Dictionary<int, double>();
			var minPerc = -1;
			var maxPerc = 100;
			// Keys are enumerated in the order they were added, 0 to 101. minPerc therefore ends
			// as the lowest filled bucket and maxPerc as the highest. With no data at all they
			// stay -1 and 100, so levels 0 to 100 are all shown as 0.
			foreach (var speedItem in dict)
			{
				if (speedItem.Value.Item2==0)
				{
					results[speedItem.Key] = 0;
					continue;
				}

				if (minPerc == -1)
				{
					minPerc = speedItem.Key;
				}
				maxPerc = speedItem.Key;
				// Average minutes per percent for this level; the axis picker chooses between this
				// value and its percent-per-hour form.
				var minutes=speedItem.Value.Item1/speedItem.Value.Item2;
				// Average minutes per percent turned into percent per hour. For example, 3 minutes
				// per percent gives 20 %/h. Zero minutes (full reached with 100%) gives 0, as an
				// empty bucket does.
				var percents=minutes>0 ? 60/minutes : 0;
                var ourSpeed = (ChartChargingSpeedAxisTypeSelectedIndex == 0) ? minutes : percents;

				results[speedItem.Key] = ourSpeed;
			}


		

			
            // The axis title follows the axis picker so the unit matches the values produced
            // above.
            if(ChartChargingSpeedAxisTypeSelectedIndex==0)
            {
                ChartChargingSpeedAxis2Title = AppResources.Minute2;
            }
            else
            {
                ChartChargingSpeedAxis2Title = $"% / {AppResources.Hour1}";
            }

            // Only levels between the first and last filled bucket are shown. Empty levels inside
            // that range appear as 0. Values are rounded to one decimal and are not divided by
            // 100.
            ChartChargingSpeedItems = new ObservableCollection<ChartDataPoint>();
            foreach (var speed in results)
			{				
				if(speed.Key>=minPerc && speed.Key<=maxPerc)
				{
					if(speed.Key ==101)
					{
						ChartChargingSpeedItems.Add(new ChartDataPoint(AppResources.BatteryFull,Math.Round(speed.Value,1)));
					}else{
						ChartChargingSpeedItems.Add(new ChartDataPoint(speed.Key, Math.Round(speed.Value, 1)));
					}
					
				}
			}
		}
		
		#endregion


		
		#endregion

		#region Public Properties

		
		#region Charts


		/// <summary>
		/// Replaced as a whole by CalculatePowerSourceChart; the new reference raises the change
		/// the pie's ItemsSource binding follows.
		/// </summary>
		public ObservableCollection<ChartDataPoint> ChartPowerSourceItems
        {
            get
            {
                return _chartPowerSourceItems;
            }
            set
            {
                if(_chartPowerSourceItems==value) return;
                _chartPowerSourceItems=value;
                RaisePropertyChanged("ChartPowerSourceItems");
            }
        }

        /// <summary>
        /// Bound to the pie's ColorModel and replaced together with the items, so the colours line
        /// up with the slices.
        /// </summary>
        public ChartColorModel ChartColorsPowerSource
        {
            get
            {
                return _chartColorsPowerSource;
            }
            set
            {
                if(_chartColorsPowerSource==value) return;
                _chartColorsPowerSource=value;
                RaisePropertyChanged("ChartColorsPowerSource");
            }
        }


        /// <summary>
        /// Replaced by CalculateBatteryDrainsChart, whose points are fractions of 1 shown with the
        /// "0.0%" format.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartBatteryDrainsItems
        {
            get
            {
                return _chartBatteryDrainsItems;
            }
            set
            {
                if (_chartBatteryDrainsItems == value) return;
                _chartBatteryDrainsItems = value;
                RaisePropertyChanged("ChartBatteryDrainsItems");
            }
        }

        /// <summary>
        /// Holds two points, the recent and the earlier rate, or none when data is lacking.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartBatteryUsageComparisonItems
        {
            get
            {
                return _chartBatteryUsageComparisonItems;
            }
            set
            {
                if (_chartBatteryUsageComparisonItems == value) return;
                _chartBatteryUsageComparisonItems = value;
                RaisePropertyChanged("ChartBatteryUsageComparisonItems");
            }
        }

        /// <summary>
        /// True when either compared period lacks data; the bar collection is then left empty.
        /// </summary>
        public bool ChartBUCNoDataVisibilty
        {
            get
            {
                return _chartBUCNoDataVisibilty;
            }
            set
            {
                if (_chartBUCNoDataVisibilty == value) return;
                _chartBUCNoDataVisibilty = value;
                RaisePropertyChanged("ChartBUCNoDataVisibilty");
            }
        }

        /// <summary>
        /// Created on first read and reused. Steps the mode back with wrap-around, e.g. 0 becomes
        /// Modulo(-1, 4) = 3, then recalculates; the column chart follows the new collection.
        /// </summary>
        public RelayCommand ChartBUCBtnPrev
        {
            get
            {
                return _chartBUCBtnPrev ?? (_chartBUCBtnPrev = new RelayCommand(() =>
                {
                    _chartBatteryUsageComparisonCurrent =Modulo(_chartBatteryUsageComparisonCurrent - 1,4);
                    CalculateBatteryUsageComparisonChart(_chartBatteryUsageComparisonCurrent);
                }));
            }
        }

        /// <summary>
        /// Steps the mode forward with wrap-around, e.g. 3 becomes Modulo(4, 4) = 0.
        /// </summary>
        public RelayCommand ChartBUCBtnNext
        {
            get
            {
                return _chartBUCBtnNext ?? (_chartBUCBtnNext = new RelayCommand(() =>
                {
                    _chartBatteryUsageComparisonCurrent = Modulo(_chartBatteryUsageComparisonCurrent + 1,4);                     
                    CalculateBatteryUsageComparisonChart(_chartBatteryUsageComparisonCurrent);
                }));
            }
        }

        /// <summary>
        /// Replaced by CalculateDischargeByWeekday with seven points, Saturday to Sunday.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartDischargeByWeekdayItems
        {
            get
            {
                return _chartDischargeByWeekdayItems;
            }
            set
            {
                if (_chartDischargeByWeekdayItems == value) return;
                _chartDischargeByWeekdayItems = value;
                RaisePropertyChanged("ChartDischargeByWeekdayItems");
            }
        }

        /// <summary>
        /// Replaced by CalculateSettingsInfluenceChart with five points, one per setting.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartSettingsInfluenceItems
        {
            get
            {
                return _chartSettingsInfluenceItems;
            }
            set
            {
                if (_chartSettingsInfluenceItems == value) return;
                _chartSettingsInfluenceItems = value;
                RaisePropertyChanged("ChartSettingsInfluenceItems");
            }
        }

        /// <summary>
        /// Replaced by CalculateDischargeByHour with 24 points, one per hour of the day, in percent
        /// per hour.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartDischargeByHourItems
        {
            get
            {
                return _chartDischargeByHourItems;
            }
            set
            {
                if (_chartDischargeByHourItems == value) return;
                _chartDischargeByHourItems = value;
                RaisePropertyChanged("ChartDischargeByHourItems");
            }
        }

        /// <summary>
        /// Replaced on each charging speed calculation, including after a picker change.
        /// </summary>
        public ObservableCollection<ChartDataPoint> ChartChargingSpeedItems
        {
            get
            {
                return _chartChargingSpeedItems;
            }
            set
            {
                if (_chartChargingSpeedItems == value) return;
                _chartChargingSpeedItems = value;
                RaisePropertyChanged("ChartChargingSpeedItems");
            }
        }

        public ObservableCollection<string> ChartChargingSpeedTypeOptions
        {
            get
            {
                return _chartChargingSpeedTypeOptions;
            }
            set
            {
                if (_chartChargingSpeedTypeOptions == value) return;
                _chartChargingSpeedTypeOptions = value;
                RaisePropertyChanged("ChartChargingSpeedTypeOptions");
            }
        }

        /// <summary>
        /// Picking a source recalculates the charging speed data and colours. The title changes as
        /// well when chart 6 is the one shown.
        /// </summary>
        public int ChartChargingSpeedTypeSelectedIndex
        {
            get
            {
                return _chartChargingSpeedTypeSelectedIndex;
            }
            set
            {
                if (_chartChargingSpeedTypeSelectedIndex == value) return;
                _chartChargingSpeedTypeSelectedIndex = value;
                RaisePropertyChanged("ChartChargingSpeedTypeSelectedIndex");
                // Runs after the change notification, so bound controls see the new index before
                // the data is replaced.
                CalculateChargingSpeedByPercent(value);
            }
        }

        public ObservableCollection<string> ChartChargingSpeedAxisTypeOptions
        {
            get
            {
                return _chartChargingSpeedAxisTypeOptions;
            }
            set
            {
                if (_chartChargingSpeedAxisTypeOptions == value) return;
                _chartChargingSpeedAxisTypeOptions = value;
                RaisePropertyChanged("ChartChargingSpeedAxisTypeOptions");
            }
        }

        /// <summary>
        /// Picking the unit recalculates the same source's data, switching between minutes per
        /// percent and percent per hour, and retitles the axis.
        /// </summary>
        public int ChartChargingSpeedAxisTypeSelectedIndex
        {
            get
            {
                return _chartChargingSpeedAxisTypeSelectedIndex;
            }
            set
            {
                if (_chartChargingSpeedAxisTypeSelectedIndex == value) return;
                _chartChargingSpeedAxisTypeSelectedIndex = value;
                RaisePropertyChanged("ChartChargingSpeedAxisTypeSelectedIndex");
                CalculateChargingSpeedByPercent(ChartChargingSpeedTypeSelectedIndex);
            }
        }

        /// <summary>
        /// Bound to the secondary axis title built in SetChargingSpeedChart.
        /// </summary>
        public string ChartChargingSpeedAxis2Title
        {
            get
            {
                return _chartChargingSpeedAxis2Title;
            }
            set
            {
                if (_chartChargingSpeedAxis2Title == value) return;
                _chartChargingSpeedAxis2Title = value;
                RaisePropertyChanged("ChartChargingSpeedAxis2Title");
            }
        }

        /// <summary>
        /// Turned on only by SetChargingSpeedChart; every chart change through CurrentChart1 hides
        /// it again.
        /// </summary>
        public bool IsChartChargingSpeedTypePickerVisible
        {
            get
            {
                return _isChartChargingSpeedTypePickerVisible;
            }
            set
            {
                if (_isChartChargingSpeedTypePickerVisible == value) return;
                _isChartChargingSpeedTypePickerVisible = value;
                RaisePropertyChanged("IsChartChargingSpeedTypePickerVisible");
            }
        }

        /// <summary>
        /// Area fill colour: the chosen source colour with a partial alpha prefix.
        /// </summary>
        public Color ChartChargingSpeedColor
        {
            get
            {
                return _chartChargingSpeedColor;
            }
            set
            {
                if (_chartChargingSpeedColor == value) return;
                _chartChargingSpeedColor = value;
                RaisePropertyChanged("ChartChargingSpeedColor");
            }
        }

        /// <summary>
        /// Opaque stroke in the same colour as the fill.
        /// </summary>
        public Color ChartChargingSpeedStrokeColor
        {
            get
            {
                return _chartChargingSpeedStrokeColor;
            }
            set
            {
                if (_chartChargingSpeedStrokeColor == value) return;
                _chartChargingSpeedStrokeColor = value;
                RaisePropertyChanged("ChartChargingSpeedStrokeColor");
            }
        }
		
		/// <summary>
		/// Set by each Set method; the text for a visible hint comes from GetChartHint.
		/// </summary>
		public bool HintVisible
		{
			get
			{
				return _hintVisible;
			}
			set
			{
				if(_hintVisible==value) return;
				_hintVisible=value;
				RaisePropertyChanged("HintVisible");
			}
		}

		/// <summary>
		/// Modulo that keeps the result in 0 to m-1 for positive m. C# % keeps the sign of x, so -1
		/// % 4 is -1, and adding m gives 3.
		/// </summary>
		private int Modulo(int x,int m)
		{
			int a = x % m;
			if (a >= 0) return a;
			return a + m;
		}

        #endregion

        #endregion
    }
}
