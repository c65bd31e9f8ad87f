/*
 * Shows the log page, bound to the shared log view model, and has the main chart view model
 * compute its chart on creation.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
	public partial class Log : ContentPage
	{
		public Log()
		{
			InitializeComponent();
			BindingContext = App.Locator.Log;
			// The chart view model gets this page's navigation before its chart is calculated.
			App.Locator.MainChart.Navigation = Navigation;
			App.Locator.MainChart.CalculateChart();
		}

		protected override void OnDisappearing()
		{
			dateRangePicker.Unfocus();
			base.OnDisappearing();
		}
	}
}
