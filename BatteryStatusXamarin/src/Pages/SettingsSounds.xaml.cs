/*
 * Builds a sound settings page with five pickers that all list the same eleven choices. Each
 * picker's selected index is bound two-way to a named property on App.Locator.SettingsSounds,
 * which is also the page's binding context. Labels are filled from resources when the page
 * appears, and pickers are unfocused when it disappears.
 */
using System;
using BatteryStatusXamarin.Services;
using Shared.Resources;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class SettingsSounds
    {
        public SettingsSounds()
        {
            InitializeComponent();
            BindingContext = App.Locator.SettingsSounds;

            // The property name is resolved at runtime, so it must match a property of
            // App.Locator.SettingsSounds exactly.
            InitPicker(SoundPickerBatteryLow, "SoundBatteryLowSelectedIndex");
            InitPicker(SoundPickerBatteryFull, "SoundBatteryFullSelectedIndex");
            InitPicker(SoundPickerBatteryDraining, "SoundBatteryDrainingSelectedIndex");
            InitPicker(SoundPickerStartedCharging, "SoundStartedChargingSelectedIndex");
            InitPicker(SoundPickerFinishedCharging, "SoundFinishedChargingSelectedIndex");
        }

        #region protected

        protected override void OnDisappearing()
        {
            SoundPickerBatteryLow.Unfocus();
            SoundPickerBatteryFull.Unfocus();
            SoundPickerBatteryDraining.Unfocus();

            SoundPickerStartedCharging.Unfocus();
            SoundPickerFinishedCharging.Unfocus();

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            startedChargingLabel.Text = string.Format("{0} ({1})", AppResources.SoundLabelStartedCharging1, AppResources.SoundLabelStartedCharging2);
            finishedChargingLabel.Text = string.Format("{0} ({1})", AppResources.SoundLabelFinishedCharging1, AppResources.SoundLabelFinishedCharging2);

            // Re-runs layout because the two label texts were just replaced.
            scrollview1.ForceLayout();

            base.OnAppearing();
        }

        #endregion

        #region private

        private void InitPicker(Picker picker, string bindingPropertyName)
        {
            // Item order defines the stored index: 0 is none, 1 default, 2–8 sounds #1–#7, and
            // 9–10 voices #1–#2. Reordering these would remap every saved choice.
            picker.Items.Add(AppResources.SoundNone);
            picker.Items.Add(AppResources.SoundDefault);

            picker.Items.Add(string.Format("{0} #1", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #2", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #3", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #4", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #5", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #6", AppResources.Sound));
            picker.Items.Add(string.Format("{0} #7", AppResources.Sound));

            picker.Items.Add(string.Format("{0} #1", AppResources.SoundVoice));
            picker.Items.Add(string.Format("{0} #2", AppResources.SoundVoice));

            // Bound only after the items exist, since Picker limits SelectedIndex to its current
            // item range.
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding(bindingPropertyName, mode: BindingMode.TwoWay, source: App.Locator.SettingsSounds));
        }

        private void TextToSpeechBtn_Click(object sender, EventArgs e)
        {
            // Resolves the platform implementation at runtime to open the device's text-to-speech
            // settings.
            DependencyService.Get<ISettingsService>().OpenTextToSpeechSetting();
        }

        #endregion
    }
}
