using BatteryStatusXamarin.Services;
using Shared.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class CalibrateActivities
    {
        public CalibrateActivities()
        {
            InitializeComponent();

            // The page binds to the shared locator view model, so its state outlives this page
            // instance.
            BindingContext = App.Locator.Activity;

            var type = GetType().Name;
            DependencyService.Get<IAppInfo>().Trait(type);
            DependencyService.Get<IAnalyticsManager>().SetPage(type);
        }

        protected override void OnAppearing()
        {
            // Handlers attach on each appearance and detach on the hardware back button. They stay
            // attached while the test page is on top, so any earlier subscription is removed first
            // and returning to this page does not add a second one.
            App.Battery.OnChargerStatusChanged -= App.Locator.Activity.ActivityViewModel_OnChargerStatusChanged;
            App.Battery.OnChargerStatusChanged += App.Locator.Activity.ActivityViewModel_OnChargerStatusChanged;
            App.Locator.Activity._connectivity.OnNetworkChanged -= App.Locator.Activity.NetworkChanged;
            App.Locator.Activity._connectivity.OnNetworkChanged += App.Locator.Activity.NetworkChanged;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            App.Battery.OnChargerStatusChanged -= App.Locator.Activity.ActivityViewModel_OnChargerStatusChanged;
            App.Locator.Activity._connectivity.OnNetworkChanged -= App.Locator.Activity.NetworkChanged;

            return base.OnBackButtonPressed();
        }
    }
}
