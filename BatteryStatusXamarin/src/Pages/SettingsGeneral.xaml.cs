/*
 * Shows the general settings page, whose four pickers each offer two localized choices and are
 * bound two-way to index properties of the shared SettingsGeneral view model from App.Locator. The
 * constructor keeps the newest page in a static Instance, reports the page's type name to IAppInfo
 * and analytics, and calls SetStartProperties before wiring the pickers. On leaving, the page
 * calls UpdateDataIfPropertiesChanged, so these two view model calls bracket each visit.
 */
using Xamarin.Forms;
using System;
using BatteryStatusXamarin.ViewModel;
using BatteryStatusXamarin.Services;

namespace BatteryStatusXamarin.Pages
{
    public partial class SettingsGeneral : ContentPage
    {
        /// <summary>
        /// Reassigned by every constructor call, so it refers to the most recently built page.
        /// </summary>
        static SettingsGeneral _instance;
        public static SettingsGeneral Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        public SettingsGeneral()
        {
            InitializeComponent();
            _instance = this;

            // The pickers below bind to this same view model instance through an explicit source.
            BindingContext = App.Locator.SettingsGeneral;
            var pageName = GetType().Name;

            DependencyService.Get<IAppInfo>().Trait(pageName);
            DependencyService.Get<Shared.Services.IAnalyticsManager>().SetPage(pageName);
            App.Locator.SettingsGeneral.SetStartProperties();

            // Items are added before the binding is set, so the bound index selects from a filled
            // list, where index 0 is the first item added and 1 the second.
            DataPeriodPicker.Items.Add(Shared.Resources.AppResources.GatherDataPeriodTypeDay);
            DataPeriodPicker.Items.Add(Shared.Resources.AppResources.GatherDataPeriodTypeMonth);
            var bind = new Binding("GatherDataPeriodTypeSelectedIndex", mode: BindingMode.TwoWay, source: App.Locator.SettingsGeneral);
            DataPeriodPicker.SetBinding(Picker.SelectedIndexProperty, bind);

            TemperatureScalePicker.Items.Add(Shared.Resources.AppResources.TemperatureCelcius);
            TemperatureScalePicker.Items.Add(Shared.Resources.AppResources.TemperatureFahrenheit);
            var bindTemperatureScalePicker = new Binding("TemperatureScaleSelectedIndex", mode: BindingMode.TwoWay, source: App.Locator.SettingsGeneral);
            TemperatureScalePicker.SetBinding(Picker.SelectedIndexProperty, bindTemperatureScalePicker);


            TimeLeftDataSourcePicker.Items.Add(Shared.Resources.AppResources.TimeLeftBatteryUsageCurrent);
            TimeLeftDataSourcePicker.Items.Add(Shared.Resources.AppResources.TimeLeftBatteryUsageAverage);
            var bindTimeLeftDataSourcePicker = new Binding("TimeLeftDataSourceSelectedIndex", mode: BindingMode.TwoWay, source: App.Locator.SettingsGeneral);
            TimeLeftDataSourcePicker.SetBinding(Picker.SelectedIndexProperty, bindTimeLeftDataSourcePicker);

            TimeLeftFormatPicker.Items.Add(Shared.Resources.AppResources.TimeLeftToZeroShort);
            TimeLeftFormatPicker.Items.Add(Shared.Resources.AppResources.TimeLeftDateTimeShort);
            var bindTimeLeftFormatPicker = new Binding("TimeLeftFormatSelectedIndex", mode: BindingMode.TwoWay, source: App.Locator.SettingsGeneral);
            TimeLeftFormatPicker.SetBinding(Picker.SelectedIndexProperty, bindTimeLeftFormatPicker);
        }

        protected override void OnDisappearing()
        {
            // Each picker loses focus before the view model compares properties.
            DataPeriodPicker.Unfocus();
            TemperatureScalePicker.Unfocus();
            TimeLeftDataSourcePicker.Unfocus();
            TimeLeftFormatPicker.Unfocus();
            App.Locator.SettingsGeneral.UpdateDataIfPropertiesChanged();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Trailing copies of the Colon resource's first character are trimmed, so "Time left:"
            // becomes "Time left".
            timeLeftLabel.Text = Shared.Resources.AppResources.StatsTimeLeft.TrimEnd(Shared.Resources.AppResources.Colon.ToCharArray()[0]);
            scrollview1.ForceLayout();

            base.OnAppearing();
        }

        /// <summary>
        /// Public and reachable through Instance; it only re-runs layout of the scroll view.
        /// </summary>
        public void RefreshView()
        {
            scrollview1.ForceLayout();
        }
    }
}
