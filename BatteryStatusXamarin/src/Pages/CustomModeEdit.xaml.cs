/*
 * Edits one custom mode held as the page's BindingContext. The constructor fills the sleep-timeout
 * and sound-mode pickers and binds their selected index two-way to the mode. Save and delete check
 * write-settings permission only when the mode is enabled; without it they show an alert, open the
 * permission screen and leave the page open. Save simply closes the page, while the hardware back
 * button first asks the CustomModes view model to reload the mode by its Id.
 */
using System;
using System.Linq;
using Shared;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;
using System.ComponentModel;
using Shared.Model;
using Shared.Resources;

namespace BatteryStatusXamarin.Pages
{
	public partial class CustomModeEdit
    {
		public CustomModeEdit (bool cannotDelete)
		{
			InitializeComponent ();

		    // When true, the delete button is hidden, so DeleteMode_Click cannot be reached from
		    // this page.
		    if (cannotDelete)
		        DeleteButton.IsVisible = false;

            InitializeValues();
		}

        private void InitializeValues()
        {
            // The selected index, not the text, is bound to SleepTimeout, so adding order sets the
            // meaning: index 0 is 15 seconds, 2 is one minute, 6 is thirty minutes.
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 15, AppResources.SecondFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 30, AppResources.SecondFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 1, AppResources.MinuteFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 2, AppResources.MinuteFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 5, AppResources.MinuteFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 10, AppResources.MinuteFirstLetter));
            SleepTimeoutPicker.Items.Add(string.Format("{0} {1}", 30, AppResources.MinuteFirstLetter));
            // The binding source is fixed to the BindingContext held when this runs, not to any
            // context assigned later.
            SleepTimeoutPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SleepTimeout", BindingMode.TwoWay, null, null, null, BindingContext));

            // Index 0 is off, 1 vibration, 2 on.
            SoundModePicker.Items.Add(AppResources.SoundModeOff);
            SoundModePicker.Items.Add(AppResources.SoundModeVibration);
            SoundModePicker.Items.Add(AppResources.SoundModeOn);
            SoundModePicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SoundMode", BindingMode.TwoWay, null, null, null, BindingContext));
        }

        private async void BrightnessCheckbox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrightnessCheckbox.IsChecked))
            {
	            // Checking hides the slider: fade out over 250 ms, then hide it. Unchecking shows
	            // it before fading in, so the fade is visible.
	            if (BrightnessCheckbox.IsChecked)
	            {
	                await BrightnessSlider.FadeTo(0, 250);
	                BrightnessSlider.IsVisible = false;
	            }
	            else
	            {
	                BrightnessSlider.IsVisible = true;
	                await BrightnessSlider.FadeTo(1, 250);
                }
            }
        }

        private async void SaveMode_Click(object sender, EventArgs e)
	    {
	        // After the permission prompt the page stays open, so the user must press save again.
	        if (((CustomMode)BindingContext).IsEnabled && !
	            DependencyService.Get<ISettingsService>().CanWriteSettings())
	        {
	            await App.Locator.Main.MainPage.Navigation.ModalStack.Last().DisplayAlert(AppResources.Permission,
	                AppResources.PermissionSettings,
	                AppResources.Ok);
	            DependencyService.Get<ISettingsService>().StartSettingsPermissionActivity();
	        }
	        else
	        {
	            // Not awaited; the pickers' two-way bindings have already written the values to
	            // the mode.
	            Navigation.PopModalAsync();
	        }
	    }

	    private async void DeleteMode_Click(object sender, EventArgs e)
	    {
	        var customMode = (CustomMode)BindingContext;

            if (customMode.IsEnabled)
            {
                // Deleting the enabled mode needs OK on this prompt; Cancel ends the handler with
                // nothing changed.
                if(!await App.Locator.Main.MainPage.Navigation.ModalStack.Last().DisplayAlert("", AppResources.CustomModeDeleteActiveMsg, AppResources.Ok, AppResources.Cancel))
                    return;

	            if (!DependencyService.Get<ISettingsService>().CanWriteSettings())
	            {
	                await App.Locator.Main.MainPage.Navigation.ModalStack.Last().DisplayAlert(AppResources.Permission, AppResources.PermissionSettings, AppResources.Ok);
	                DependencyService.Get<ISettingsService>().StartSettingsPermissionActivity();
	                return;
	            }
            }

	        App.Locator.CustomModes.DeleteModeCmd.Execute(customMode.Id);
	        Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            var modeId = ((CustomMode) BindingContext).Id;
            App.Locator.CustomModes.ReloadMode(modeId);

            return base.OnBackButtonPressed();
        }
    }
}
