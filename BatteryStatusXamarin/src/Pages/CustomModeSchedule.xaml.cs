/*
 * Provides a modal page for scheduling a custom mode. It binds to the shared custom-modes view
 * model, fills a picker with the mode names and labels the weekdays in the current culture, then
 * puts the view model into scheduling mode. While the page is visible it listens for string
 * messages: on success it closes itself, and on each validation failure it shows a localized
 * alert.
 */
using Shared.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Messaging;

namespace BatteryStatusXamarin.Pages
{
    public partial class CustomModeSchedule : ContentPage
    {
        public CustomModeSchedule()
        {
            InitializeComponent();

            // The picker binding in InitializeValues uses this same view model instance as its
            // source.
            BindingContext = App.Locator.CustomModes;

            InitializeValues();

            App.Locator.CustomModes.InitializeSchedulingMode();
        }

        protected override void OnAppearing()
        {
            // The listener is registered only while the page is visible and removed in
            // OnDisappearing, so a hidden page ignores scheduling messages.
            Messenger.Default.Register<string>(this, OnStringMessageReceived);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Messenger.Default.Unregister<string>(this);
            base.OnDisappearing();
        }

        /// <summary>
        /// Any message not matched below is ignored.
        /// </summary>
        private async void OnStringMessageReceived(string msg)
        {
            if (msg == "ScheduledModeSuccess")
            {
                Navigation.PopModalAsync();
                return;
            }

            if (msg == "ScheduledModeStartEndTimeEqual")
            {
                await DisplayAlert("", AppResources.ConflictScheduleStartEndTime, AppResources.Ok);
                return;
            }
            
            if (msg == "ScheduledModeNoDaysSelected")
            {
                await DisplayAlert("", AppResources.SelectOneDay, AppResources.Ok);
                return;
            }

            if (msg == "ScheduledModeConflict")
            {
                await DisplayAlert(AppResources.Conflict, AppResources.ConflictScheduleMsg, AppResources.Ok);
                return;
            }
        }

        private void InitializeValues()
        {
            ModePicker.Items.Clear();
            for (var i = 0; i < App.Locator.CustomModes.CustomModeList.Count; i++)
            {
                ModePicker.Items.Add(App.Locator.CustomModes.CustomModeList[i].Name);
            }
            // With OneWayToSource the selected index flows only into the view model. Items were
            // added in list order, so index i maps to CustomModeList[i].
            ModePicker.SetBinding(Picker.SelectedIndexProperty, new Binding("ModeToScheduleSelectedIndex", mode: BindingMode.OneWayToSource, source: App.Locator.CustomModes));

            var culture = CultureInfo.CurrentCulture;
            string[] names = culture.DateTimeFormat.DayNames;
            DayOfWeek1Label.Text = names[1];
            DayOfWeek2Label.Text = names[2];
            DayOfWeek3Label.Text = names[3];
            DayOfWeek4Label.Text = names[4];
            DayOfWeek5Label.Text = names[5];
            DayOfWeek6Label.Text = names[6];
            // DayNames begins with Sunday at index 0, so the labels read Monday through Saturday,
            // with Sunday placed last.
            DayOfWeek7Label.Text = names[0];
        }
    }
}
