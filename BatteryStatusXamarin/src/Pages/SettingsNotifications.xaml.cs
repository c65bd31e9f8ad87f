/*
 * Code-behind for a notification settings page that binds to a shared view model from App.Locator
 * and exposes the most recent page through a static Instance. The constructor fills the
 * drain-sensitivity picker and binds its index two-way, and tapping an activity runs the view
 * model's add command. Each time the page appears, the view model reloads its activities. The
 * public Init/Add/Remove methods mirror those changes into a layout of
 * ActivityNotificationSettingItem children.
 */
using System.Collections.ObjectModel;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Pages.Controls;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.ViewModel;
using Shared.Resources;
using Shared.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class SettingsNotifications : ContentPage
    {
        static SettingsNotifications _instance;
        public static SettingsNotifications Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }
        public SettingsNotifications()
        {
            InitializeComponent();
            // Each new page overwrites the static field, so Instance always refers to the most
            // recently constructed page.
            _instance = this;
            BindingContext = App.Locator.SettingsNotifications;
            var pageName = GetType().Name;
            DependencyService.Get<IAppInfo>().Trait(pageName);
            DependencyService.Get<IAnalyticsManager>().SetPage(pageName);
            App.Locator.SettingsNotifications.SetStartProperties();

            // Items are added in Low, Medium, High order, so a selected index of 0, 1 or 2 maps to
            // those levels in the bound property.
            BatteryDrainSensitivityPicker.Items.Add(AppResources.BatteryDischargingFastSensitivityLow);
            BatteryDrainSensitivityPicker.Items.Add(AppResources.BatteryDischargingFastSensitivityMedium);
            BatteryDrainSensitivityPicker.Items.Add(AppResources.BatteryDischargingFastSensitivityHigh);
            // The view model is passed as the binding source, so this binding does not depend on
            // the page's BindingContext.
            var binding = new Binding(nameof(App.Locator.SettingsNotifications.BatteryDischargingFastSensitivitySelectedIndex), BindingMode.TwoWay, null, null, null, App.Locator.SettingsNotifications);
            BatteryDrainSensitivityPicker.SetBinding(Picker.SelectedIndexProperty, binding);

            activitiesList.ItemTemplate = new DataTemplate(LoadDataTemplate);
            activitiesList.ItemSelected += ActivitiesList_ItemSelected;
        }
        void ActivitiesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (activitiesList.SelectedItem != null)
            {
                App.Locator.SettingsNotifications.AddActivityToNotificationCmd.Execute(e.SelectedItem);
                // Clearing the selection lets the same row be tapped again; the ItemSelected event
                // this raises is skipped by the null check above.
                activitiesList.SelectedItem = null;
            }
        }

        public void ActivitiesForNotificationInit(ObservableCollection<Activity> activities)
        {
            ActivitiesForNotification.Children.Clear();
            foreach (var act in activities)
            {
                ActivitiesForNotification.Children.Add(new ActivityNotificationSettingItem { BindingContext = act });
            }
        }

        public void ActivitiesForNotificationAdd(Activity activity)
        {
            ActivitiesForNotification.Children.Add(new ActivityNotificationSettingItem { BindingContext = activity });
        }

        /// <summary>
        /// pos indexes Children directly, so it must match the item's position as built by Init and
        /// Add; an index out of range throws.
        /// </summary>
        public void ActivitiesForNotificationRemove(int pos)
        {
            ActivitiesForNotification.Children.RemoveAt(pos);
        }

        protected override void OnDisappearing()
        {
            // Each picker is unfocused so none stays focused after the page leaves.
            BatteryDrainSensitivityPicker.Unfocus();
            NightModeStartPicker.Unfocus();
            NightModeEndPicker.Unfocus();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            App.Locator.SettingsNotifications.LoadActivitiesForNotification();
            // The scroll view is laid out again so its size matches the reloaded content.
            scrollview1.ForceLayout();
            base.OnAppearing();
        }

        public void RefreshView()
        {
            scrollview1.ForceLayout();
        }
    }
}
