/*
 * Builds a small preview chart on a background task and then adds it to this view's chart
 * container on the main thread. The chart has a grey area series bound to LogStartPercent and a
 * thicker line series bound to LogStartRate, both read from App.Locator.MainChart. It also has
 * three axes, all hidden, so only the shapes of the series are shown.
 */
using BatteryStatusXamarin.CustomControls;
using Syncfusion.SfChart.XForms;
using BatteryStatusXamarin.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class MainChartPreview : ContentView
	{        
		public MainChartPreview ()
		{
			InitializeComponent ();
            BindingContext = App.Locator.MainChart;

            CreateChart();
		}

        private void CreateChart()
        {
            // The chart is built on a thread-pool thread, and the task is neither awaited nor
            // observed.
            Task.Run(() =>
            {
                //Creates new chart
                var sfchart = new MainChartEx();

                sfchart.IsPreview = true;
                sfchart.BackgroundColor = Xamarin.Forms.Color.Transparent;

                //Set height and width of chart
                sfchart.HeightRequest = double.Parse(Application.Current.Resources["ChartPreviewHeight"].ToString());
                sfchart.WidthRequest = double.Parse(Application.Current.Resources["ChartPreviewWidth"].ToString());

                sfchart.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;

                var display = DependencyService.Get<IDisplay>();
                var device = DependencyService.Get<IDevice>();

                // This hidden date-time axis is the X axis shared by both series.
                var missingAreaAxis = new DateTimeAxis();
                missingAreaAxis.IsVisible = false;
                missingAreaAxis.ShowMajorGridLines = false;
                missingAreaAxis.ShowMinorGridLines = false;

                //Set Primary Axis
                sfchart.PrimaryAxis = missingAreaAxis;

                // The percent area is plotted on a fixed 0–100 scale, so 50 fills half the chart
                // height.
                var axis = new NumericalAxis()
                {
                    IsVisible = false,
                    ShowMajorGridLines = false,
                    ShowMinorGridLines = false,
                    Minimum = 0,
                    Maximum = 100,
                };

                //Set Secondary Axis
                sfchart.SecondaryAxis = axis;

                var areaSeries1 = new AreaSeries()
                {
                    StrokeWidth = 0,
                    Color = Xamarin.Forms.Color.FromHex("#b3b3b3"),
                };

                // OneWay with an explicit source means the series follows the view model no matter
                // what BindingContext holds.
                areaSeries1.SetBinding(AreaSeries.ItemsSourceProperty, new Binding("LogStartPercent", BindingMode.OneWay,
                    source: App.Locator.MainChart));

                //Add Percent 
                sfchart.Series.Add(areaSeries1);

                var splineSeries1 = new FastLineSeries
                {
                    Color = Xamarin.Forms.Color.FromHex("#999999"),
                    StrokeWidth = 5,
                };

                splineSeries1.SetBinding(FastLineSeries.ItemsSourceProperty, new Binding("LogStartRate", BindingMode.OneWay,
                    source: App.Locator.MainChart));

                //Creates Ampere Rate 
                var YAxis = new NumericalAxis
                {
                    OpposedPosition = true,
                    ShowMajorGridLines = false,
                    ShowMinorGridLines = false,
                    IsVisible = false,
                    Minimum = -50,
                    Maximum = 100,
                };

                // The rate line gets its own -50 to 100 axis, so negative rates stay visible; a
                // rate of 0 sits one third of the way up, because (0+50)/150 = 1/3.
                splineSeries1.YAxis = YAxis;

                //Add Ampere Rate 
                sfchart.Series.Add(splineSeries1);

                // Changing the visual tree has to happen on the UI thread, so only this step is
                // marshalled back.
                Device.BeginInvokeOnMainThread(() =>
                {
                    chart.Children.Add(sfchart);
                });
            });
        }
    }
}
