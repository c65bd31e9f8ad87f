/*
 * Shows the widget settings page, bound to the settings view model from App.Locator. The
 * constructor builds the XAML tree, reports the page name to the app-info and analytics services,
 * and fills the fill-color picker with two choices. It binds the picker's selection two-way to the
 * view model and supplies the background color swatches.
 */
using Xamarin.Forms;
using Shared.Services;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.ViewModel;
using System.Collections.ObjectModel;

namespace BatteryStatusXamarin.Pages
{
    public partial class SettingsWidget : ContentPage
    {
        public SettingsWidget()
        {
            // Must run first so the named elements used below exist.
            InitializeComponent();

            BindingContext = App.Locator.SettingsWidget;

            string className = GetType().Name;
            DependencyService.Get<IAppInfo>().Trait(className);
            DependencyService.Get<IAnalyticsManager>().SetPage(className);

            // Color picker
            BatteryFillColorPicker.Items.Add(Shared.Resources.AppResources.TileBatteryFillWhite);
            // Order sets the bound index: choosing white writes 0 to FillColorSelectedIndex,
            // choosing default writes 1.
            BatteryFillColorPicker.Items.Add(Shared.Resources.AppResources.TileBatteryFillDefault);

            BatteryFillColorPicker.SetBinding(Picker.SelectedIndexProperty, 
                new Binding("FillColorSelectedIndex", BindingMode.TwoWay,
                            source: App.Locator.SettingsWidget));

            // Background colors
            wrapPanelColors.ItemsSource = new ObservableCollection<string>
            {
                "#f44336",
                "#e91e63",
                "#9c27b0",
                "#673ab7",
                "#3f51b5",
                "#2196f3",
                "#03a9f4",
                "#00bcd4",
                "#009688",
                "#4caf50",
                "#8bc34a",
                "#cddc39",
                "#ffeb3b",
                "#ffc107",
                "#ff9800",
                "#ff5722",
                "#795548",
                "#607d8b"
            };
        }

        protected override void OnDisappearing()
        {
            // Drops focus from the picker as the page leaves.
            BatteryFillColorPicker.Unfocus();

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Re-lays out the scroll view each time the page shows.
            scrollview1.ForceLayout();

            base.OnAppearing();
        }
    }
}
