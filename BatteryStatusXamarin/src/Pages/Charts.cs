using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.ViewModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using Shared.Resources;

namespace BatteryStatusXamarin.Pages
{
	public partial class Charts : ContentPage
	{
        private static Charts _instance;
        public static Charts Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        public CustomControls.Tooltip _tooltip;

		public Charts()
		{
			InitializeComponent();
			_instance = this;

			// The view model is shared through App.Locator, so it is given this page before the
			// chart page is initialized.
			BindingContext = App.Locator.Charts;
			App.Locator.Charts.Page = this;
			App.Locator.Charts.InitializaChartPage();
		}

		protected override void OnAppearing()
		{
			// The page may come back after OnDisappearing cleared these, so they are set again.
			_instance = this;
			BindingContext = App.Locator.Charts;

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
            // a picker left open will freeze navigation
            chartChargingSpeedAxisTypePicker.Unfocus();
            chartChargingSpeedTypePicker.Unfocus();
            _instance = null;

            // Clearing the binding context detaches the page from the shared view model, which
            // outlives the page; OnAppearing binds it again.
            BindingContext = null;

			base.OnDisappearing();
		}

        private async void HintTapped(object sender, System.EventArgs args)
		{
            // An empty hint means there is nothing to show, so the tap also gets no pressed
            // feedback.
            if (string.IsNullOrEmpty(App.Locator.Charts.GetChartHint()))
			{
				return;
			}

			// The tooltip is positioned from HintGridOuter.Location, so it must be refreshed from
			// screen coordinates on every tap.
			HintGridOuter.Location =
			    DependencyService.Get<IDisplay>().GetLocationOnScreen(HintGridOuter.ViewGroup);
            
			TopBgRight1ImgPressed.Opacity = 1;
			// Showing the pressed image for 150 ms gives the tap visible feedback before the
			// tooltip opens.
			await Task.Delay(150);
			TopBgRight1ImgPressed.Opacity = 0;
			await Task.Delay(1);

            _tooltip =
                new CustomControls.Tooltip(HintGridOuter, App.Locator.Charts.GetChartHint(), 4, 1);
			_tooltip.Open();
		}
	}
}
