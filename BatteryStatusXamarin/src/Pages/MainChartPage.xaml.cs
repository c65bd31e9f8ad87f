/*
 * Locks the display to landscape, binds the page to the shared MainChart view model from
 * App.Locator, and on first appearance builds a Syncfusion chart on a background task before
 * swapping it into the "chart" container on the main thread. Both series, both axis titles, the
 * right axis range and the history data type come from OneWay bindings to that same view model, so
 * the page holds no chart data itself. InitializeUI shows and sizes the phone header once the
 * display reports landscape, or shows the tablet header instead. The two tap handlers flash a
 * pressed state and then open a Tooltip anchored on their hint grid.
 */
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Helpers;
using Syncfusion.SfChart.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class MainChartPage : ContentPage
    {
		/// <summary>
		/// OnAppearing runs every time the page becomes visible, so this flag limits chart and UI
		/// setup to the first time; it is set as soon as that work is queued, not when the chart is
		/// actually on screen.
		/// </summary>
		bool _initialized = false;
        /// <summary>
        /// Holds the most recently opened tooltip; each hint tap replaces it with a new one.
        /// </summary>
        Tooltip _tooltip;

		public MainChartPage ()
		{
			InitializeComponent ();

            // The XAML bindings and the chart bindings built in CreateChart both read from this
            // same view model instance.
            BindingContext = App.Locator.MainChart;
            App.Locator.MainChart.Navigation = Navigation;

            // Landscape is requested here, and InitializeUI waits for it to take effect before
            // measuring the screen.
            DependencyService.Get<Services.IDisplay>().Orientation = Services.Orientation.Landscape;

            // The page's runtime type name serves as the page identifier for both the app info
            // trait and the analytics page.
            string pageName = GetType().Name;
            DependencyService.Get<Services.IAppInfo>().Trait(pageName);
            DependencyService.Get<Shared.Services.IAnalyticsManager>().SetPage(pageName);
        }

        protected override void OnAppearing()
        {
            if (!_initialized)
            {
                CreateChart();

                InitializeUI();

                _initialized = true;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Focus is cleared from both pickers before the page leaves the screen.
            dateRangePicker.Unfocus();
            chartTypePicker.Unfocus();

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Portrait is restored only on the back button path; other ways of leaving the page
            // keep landscape.
            DependencyService.Get<Services.IDisplay>().Orientation = Services.Orientation.Portrait;

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Builds the whole chart inside Task.Run and only touches the visual tree on the main
        /// thread at the end. Density scales margins into pixels; with density 2 the date labels
        /// get 10 on each side and the numeric labels 12 above and below.
        /// </summary>
        void CreateChart()
        {
            Task.Run(() =>
            {
                var density = DependencyService.Get<Services.IDisplay>().Density;
                var sfchart = new MainChartEx()
                {
					BackgroundColor = Color.Transparent,
					StyleId = "MainChart"
				};

                //History, PrimaryAxis - Date
                var dateTimeAxis = new DateTimeAxis();
                // The number of date labels follows the view model's MaximumDateLabels.
                dateTimeAxis.SetBinding(ChartAxis.MaximumLabelsProperty,
                    new Binding("MaximumDateLabels", BindingMode.OneWay, source: App.Locator.MainChart));
                dateTimeAxis.AxisLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                dateTimeAxis.AxisLineStyle.StrokeWidth = 1;
                dateTimeAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                dateTimeAxis.MajorGridLineStyle.StrokeWidth = 1;
                dateTimeAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                dateTimeAxis.MinorGridLineStyle.StrokeWidth = 1;
                dateTimeAxis.MajorTickStyle.StrokeColor = Color.FromHex("#9f9fa0");
                dateTimeAxis.MajorTickStyle.StrokeWidth = 1;
                dateTimeAxis.LabelStyle.TextColor = Color.White;
                // Day, abbreviated month, then 24-hour time with seconds.
                dateTimeAxis.LabelStyle.LabelFormat = "dd MMM HH:mm:ss";
                dateTimeAxis.LabelStyle.Font = Font.OfSize("sans-serif", 14);
                //יש קטעים חתוכים ולכן משאיר אחוזים לשוליים
                dateTimeAxis.LabelStyle.Margin = new Thickness(5 * density, 0, 5 * density, 0);
                sfchart.PrimaryAxis = dateTimeAxis;

                //History, SecondaryAxis - Temperature
                var LeftAxis = new NumericalAxis();
                LeftAxis.Title.SetBinding(ChartAxisTitle.TextProperty,
                    new Binding("LeftAxisTitle", BindingMode.OneWay, source: App.Locator.MainChart));
                LeftAxis.Title.TextColor = Color.FromHex("#1BA1E2");
                LeftAxis.Title.Font = LeftAxis.Title.Font.WithSize(20);
                LeftAxis.AxisLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                LeftAxis.AxisLineStyle.StrokeWidth = 1;
                LeftAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                LeftAxis.MajorGridLineStyle.StrokeWidth = 1;
                LeftAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                LeftAxis.MinorGridLineStyle.StrokeWidth = 1;
                LeftAxis.MajorTickStyle.StrokeColor = Color.FromHex("#9f9fa0");
                LeftAxis.MajorTickStyle.StrokeWidth = 1;
                LeftAxis.LabelStyle.TextColor = Color.White;
                LeftAxis.LabelStyle.Font = Font.OfSize("sans-serif", 14);
                //יש קטעים חתוכים ולכן משאיר פיקסלים לשוליים
                LeftAxis.LabelStyle.Margin = new Thickness(0, 6 * density, 0, 6 * density);
                // Shift pulls the first and last labels inward instead of letting them hang past
                // the axis ends.
                LeftAxis.EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Shift;
                sfchart.SecondaryAxis = LeftAxis;

                //temp series
                var areaSeries = new AreaSeries
                {
                    StrokeColor = Color.FromHex("#FF1BA1E2"),
                    StrokeWidth = 2,
                    Color = Color.FromHex("#781BA1E2"),
					Opacity = 0.5
				};
                // The area series plots LogPercent against the date axis and the left numeric
                // axis.
                areaSeries.SetBinding(ChartSeries.ItemsSourceProperty,
                    new Binding("LogPercent", BindingMode.OneWay, source: App.Locator.MainChart));
                sfchart.Series.Add(areaSeries);

                //current series
                var fastLineSeries = new FastLineSeries
                {
					Color = Color.FromHex("#dddc5d"),
					StrokeWidth = 2
				};
                fastLineSeries.SetBinding(ChartSeries.ItemsSourceProperty,
                        new Binding("LogRate", BindingMode.OneWay, source: App.Locator.MainChart));
                // The rate series gets its own axis on the opposite side, without grid lines, so
                // its lines do not mix with the left axis grid.
                var RightAxis = new NumericalAxis();
                RightAxis.OpposedPosition = true;
                RightAxis.ShowMajorGridLines = false;
                RightAxis.ShowMinorGridLines = false;
                // These fixed limits are set first; the bindings below then replace Minimum and
                // Maximum with ChartRateMinValue and ChartRateMaxValue.
                RightAxis.Minimum = -100;
                RightAxis.Maximum = 100;
                fastLineSeries.YAxis = RightAxis;
                fastLineSeries.YAxis.SetBinding(NumericalAxis.MinimumProperty,
                    new Binding("ChartRateMinValue", BindingMode.OneWay, source: App.Locator.MainChart));
                fastLineSeries.YAxis.SetBinding(NumericalAxis.MaximumProperty,
                    new Binding("ChartRateMaxValue", BindingMode.OneWay, source: App.Locator.MainChart));

                fastLineSeries.YAxis.Title.SetBinding(ChartAxisTitle.TextProperty,
                    new Binding("RightAxisTitle", BindingMode.OneWay, source: App.Locator.MainChart));
                fastLineSeries.YAxis.Title.TextColor = Color.FromHex("#dddc5d");
                // Taken from the left axis title font so both titles share the same face at size
                // 20.
                fastLineSeries.YAxis.Title.Font = LeftAxis.Title.Font.WithSize(20);
                fastLineSeries.YAxis.AxisLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                fastLineSeries.YAxis.AxisLineStyle.StrokeWidth = 1;
                fastLineSeries.YAxis.MajorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                fastLineSeries.YAxis.MajorGridLineStyle.StrokeWidth = 1;
                fastLineSeries.YAxis.MinorGridLineStyle.StrokeColor = Color.FromHex("#9f9fa0");
                fastLineSeries.YAxis.MinorGridLineStyle.StrokeWidth = 1;
                fastLineSeries.YAxis.MajorTickStyle.StrokeColor = Color.FromHex("#9f9fa0");
                fastLineSeries.YAxis.MajorTickStyle.StrokeWidth = 1;
                fastLineSeries.YAxis.LabelStyle.TextColor = Color.White;
                fastLineSeries.YAxis.LabelStyle.Font = Font.OfSize("sans-serif", 14);
                //יש קטעים חתוכים ולכן משאיר פיקסלים לשוליים
                fastLineSeries.YAxis.LabelStyle.Margin = new Thickness(0, 6 * density, 0, 6 * density);
                fastLineSeries.YAxis.EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Shift;
                sfchart.Series.Add(fastLineSeries);

                //pan and zoom
                sfchart.ChartBehaviors.Add(new ChartZoomPanBehavior()
                {
                    ZoomMode = ZoomMode.X,
                    EnableDoubleTap = true,
                    MaximumZoomLevel = 5
                });

                //Trackball
                var style = new ChartTrackballLabelStyle()
                {
                    Font = Font.OfSize("sans-serif", 20),
                    Margin = new Thickness(6 * density),
                };
                // Alongside the zoom and pan behavior above (X axis only, double tap on, up to
                // level 5), the trackball shows point values with a larger label font.
                sfchart.ChartBehaviors.Add(new ChartTrackballBehavior() { LabelStyle = style });

                //Charts visibility
                var historyChartTypeBinding = new Binding("HistoryChartDataType", BindingMode.OneWay, source: App.Locator.MainChart);
                // Series visibility follows the view model's HistoryChartDataType through this
                // MainChartEx property.
                sfchart.SetBinding(MainChartEx.HistoryChartDataTypeProperty, historyChartTypeBinding);

                //End
                Device.BeginInvokeOnMainThread(() =>
                {
                    chart.Children.Clear(); //To avoid collection modification issues (can't loop AND edit at the same time)

                    // The chart built on the background task is added here on the main thread,
                    // where the visual tree may be changed.
                    chart.Children.Add(sfchart);
                });
            });
        }

        /// <summary>
        /// All work runs on the main thread inside an async lambda, so the awaits below free the UI
        /// thread while waiting.
        /// </summary>
        void InitializeUI()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var display = DependencyService.Get<Services.IDisplay>();

                var device = DependencyService.Get<Services.IDevice>();
                var locale = device.GetLocale();
                // Locales starting with "ja" in any case get a narrower title grid, 100 instead of
                // 130.
                if (locale.ToLower().StartsWith("ja"))
                {
                    AppTitleGrid.WidthRequest = 100;
                }
                else
                {
                    AppTitleGrid.WidthRequest = 130;
                }

                if (DeviceHelper.IsPhone())
                {
                    TopBgImg.IsVisible = true;
                    HintGridOuter.IsVisible = true;

                    // The sizes below assume landscape, so this polls every 10 ms until the
                    // display stops reporting portrait.
                    while (display.Orientation == Services.Orientation.Portrait)
                    {
                        await Task.Delay(10);
                    }

                    // The longer screen side is used as the reference length, which in landscape
                    // is the width.
                    var orientationLen = display.WidthDp > display.HeightDp ? display.WidthDp : display.HeightDp;

                    TopBgImg.WidthRequest = orientationLen;
                    // The header image keeps a 1920 by 218 aspect; a long side of 960 gives a
                    // height of 109.
                    TopBgImg.HeightRequest = 218d * orientationLen / 1920d;

                    // The hint spans 449/1920 of the long side and keeps a 449 by 218 aspect. For
                    // 960 that gives a width of 224.5 and a height of 224.5 * 218 / 449 = 109.
                    var hintW = (double) 449 / 1920;
                    var hintWPx = orientationLen * hintW; //size ratio in screen size
                    var hintH = hintWPx * 218 / 449; //218 = image height

                    HintGridOuter.WidthRequest = hintWPx;
                    HintGridOuter.HeightRequest = hintH;

                    // The normal and pressed hint images get the same size as their grid so the
                    // pressed one lies exactly over the other.
                    TopBgRight1Img.WidthRequest = hintWPx;
                    TopBgRight1Img.HeightRequest = hintH;

                    TopBgRight1ImgPressed.WidthRequest = hintWPx;
                    TopBgRight1ImgPressed.HeightRequest = hintH;
                }
                else //tablet
                {
                    // Tablets show the other header and hint grid with no size calculation.
                    TopBg.IsVisible = true;
                    HintGridOuter2.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Phone hint tap. The grid's Location is refreshed from its on-screen position first,
        /// since the Tooltip receives this grid as its anchor.
        /// </summary>
        async void HintTapped(object sender, EventArgs args)
        {
            HintGridOuter.Location = DependencyService.Get<Services.IDisplay>()
                .GetLocationOnScreen(HintGridOuter.ViewGroup);
            // The pressed image is shown for 150 ms to give tap feedback, then hidden again.
            TopBgRight1ImgPressed.Opacity = 1;
            await Task.Delay(150);
            TopBgRight1ImgPressed.Opacity = 0;

            await Task.Delay(1); //way to show images as updated before opening popup
            
            // The tooltip shows the GraphHint1 text over the page Content; its numeric arguments
            // are passed as they stand.
            _tooltip = new Tooltip(HintGridOuter, Shared.Resources.AppResources.GraphHint1, 3, 1, 0.6, 0.55, Content);
            _tooltip.Open();
        }

        /// <summary>
        /// Tablet hint tap, which follows the same steps as HintTapped on HintGridOuter2. Feedback
        /// here is a background color change instead of a pressed image.
        /// </summary>
        async void HintTapped2(object sender, EventArgs args)
        {
            HintGridOuter2.Location = DependencyService.Get<Services.IDisplay>()
                .GetLocationOnScreen(HintGridOuter2.ViewGroup);
            HintGridOuter2.BackgroundColor = Color.FromHex("#5d5d5d");
            await Task.Delay(150);
            HintGridOuter2.BackgroundColor = Color.FromHex("#e4e4e4");

            await Task.Delay(1); //way to show images as updated before opening popup

            // The same hint text as on phones, with different numeric arguments for the tablet
            // layout.
            _tooltip = new Tooltip(HintGridOuter2, Shared.Resources.AppResources.GraphHint1, 3, 1, 0.8, 0.45, Content);
            _tooltip.Open();
        }
    }
}
