/*
 * Serves as a settings menu: each click handler builds a new sub-page and pushes it modally onto
 * this page's Navigation stack.
 */
using System;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class Settings : ContentPage
    {
        public Settings()
        {
            // Loads the controls declared in the page markup, which raise these click handlers.
            InitializeComponent();
        }

        private async void SettingsGeneral_Click(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SettingsGeneral());
        }

        private async void SettingsNotifications_Click(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SettingsNotifications());
        }

        private async void SettingsSounds_Click(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SettingsSounds());
        }

		/// <summary>
		/// Like the other handlers, this opens a new page on every click.
		/// </summary>
		private async void SettingsWidget_Click(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new SettingsWidget());
        }
    }
}
