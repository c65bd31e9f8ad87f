/*
 * Shows the custom modes and scheduled modes and lets the user add either kind, using
 * App.Locator.CustomModes as the shared view model. The constructor must load the modes before
 * filling the fallback picker and loading scheduled modes, because both read CustomModeList. While
 * the page is visible it handles string messages from the messenger and system setting changes
 * from the settings service. OnAppearing subscribes to both and OnDisappearing removes both, so
 * these handlers run only while the page is shown.
 */
using System;
using System.Linq;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Pages.Controls;
using GalaSoft.MvvmLight.Messaging;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class CustomModes : ContentPage
    {
        public CustomModes()
        {
            InitializeComponent();
            BindingContext = App.Locator.CustomModes;
            CustomModeShortListView.ViewTemplate = typeof(CustomModeItem);
            CustomModeShortListView.OnSourceItemChanged += CustomModeShortListView_OnSourceItemChanged;
            // Must run before InitializeValues, which fills the picker from CustomModeList.
            App.Locator.CustomModes.LoadModes();
            InitializeValues();
            // Placed after LoadModes because the scheduled modes are resolved against the loaded
            // CustomModeList.
            App.Locator.CustomModes.ScheduledModeList = ScheduledModesHelper.LoadScheduledModes(DbHelper.Connection, App.Locator.CustomModes.CustomModeList, DependencyService.Get<IAppInfo>());
            ShowScheduledModes();
        }

        void CustomModeShortListView_OnSourceItemChanged(object sender, EventArgs e)
        {
            // Pairs each item with the child at the same position, so Children must hold at least
            // as many entries as ItemsSource yields.
            int counter = 0;
            foreach (var item in CustomModeShortListView.ItemsSource)
            {
                CustomModeShortListView.Children[counter].BindingContext = item;
                // Only CustomModeItem children have a switch to refresh; other children just get
                // the new binding context.
                if (CustomModeShortListView.Children[counter] is CustomModeItem)
                {
                    ((CustomModeItem)CustomModeShortListView.Children[counter]).RefreshSwitch();
                }
               counter++;
            }
        }

        protected override void OnAppearing()
        {
            Messenger.Default.Register<string>(this, OnStringMessageReceived);
            DependencyService.Get<ISettingsService>().OnSystemSettingChanged += CustomModes_OnSystemSettingChanged;
            // Rebinds the list, picker and schedule list on every appearance, not only at
            // construction.
            CustomModeShortListView.SourceItemChanged();
            InitializeValues();
            ShowScheduledModes();
            base.OnAppearing();
        }

        void CustomModes_OnSystemSettingChanged(object sender, CustomMode e)
        {
            // Passes the changed mode to the view model's ModeToggled command, as a user toggle
            // would.
            App.Locator.CustomModes.ModeToggled.Execute(e);
        }

        protected override void OnDisappearing()
        {
            Messenger.Default.Unregister<string>(this);
            DependencyService.Get<ISettingsService>().OnSystemSettingChanged -= CustomModes_OnSystemSettingChanged;
            base.OnDisappearing();
        }

        private void InitializeValues()
        {
            try
            {
                // Clearing first keeps repeated calls from OnAppearing or the LoadModes message
                // from adding the names twice.
                FallbackModePicker.Items.Clear();
                for (int i = 0; i < App.Locator.CustomModes.CustomModeList.Count; i++)
                {
                    FallbackModePicker.Items.Add(App.Locator.CustomModes.CustomModeList[i].Name);
                }
                // The picker index matches the CustomModeList index because names are added in
                // list order, e.g. index 2 is the third mode.
                var fallbackBinding = new Binding("FallbackModeSelectedIndex", BindingMode.TwoWay, source: App.Locator.CustomModes);
                FallbackModePicker.SetBinding(Picker.SelectedIndexProperty, fallbackBinding);
                App.Locator.CustomModes.SetFallbackModeIndex();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Messages other than the three cases below are ignored.
        /// </summary>
        private async void OnStringMessageReceived(string obj)
        {
            switch (obj)
            {
                case "LoadModes":
                    CustomModeShortListView.SourceItemChanged();
                    InitializeValues();
                    ShowScheduledModes();
                    break;

                case "LoadScheduledModes":
                    ShowScheduledModes();
                    break;

                case "Permission":
                    // The settings permission screen opens only after the user dismisses the
                    // alert.
                    await DisplayAlert(AppResources.Permission, AppResources.PermissionSettings, AppResources.Ok);
                    DependencyService.Get<ISettingsService>().StartSettingsPermissionActivity();
                    break;
            }
        }

        private void ShowScheduledModes()
        {
            try
            {
                var sl = new StackLayout();
                sl.Spacing = 12;
                // The StyleId tags this stack so the next call can find and replace it instead of
                // stacking a second list.
                sl.StyleId = "ScheduledModeList";
                for (int i = 0; i < App.Locator.CustomModes.ScheduledModeList.Count; i++)
                {
                    sl.Children.Add(new ScheduledModeItem() { BindingContext = App.Locator.CustomModes.ScheduledModeList[i] });
                }
                var oldStack = ScheduledModeList1.Children.FirstOrDefault(x => x.StyleId == sl.StyleId);
                // On the first call there is no tagged stack yet, so nothing is removed.
                if (oldStack != null && ScheduledModeList1.Children.Contains(oldStack))
                {
                    ScheduledModeList1.Children.Remove(oldStack);
                }
                ScheduledModeList1.Children.Add(sl);
            }
            catch (Exception)
            {
            }
        }

        private async void AddMode_Click(object sender, EventArgs e)
        {
            // The editor opens modally over this page with a new CustomMode whose Id is -1.
            await Navigation.PushModalAsync(new CustomModeEdit(true) { BindingContext = new CustomMode() { Id = -1 } });
        }

        private async void AddScheduledMode_Click(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new CustomModeSchedule());
        }
    }
}
