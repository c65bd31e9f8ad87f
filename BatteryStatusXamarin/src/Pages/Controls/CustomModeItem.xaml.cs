/*
 * View for one CustomMode set as its BindingContext. Tapping edit opens a modal editor on that
 * same object, and toggling the switch hands it to a shared command.
 */
using Shared.Model;
using Xamarin.Forms;
using System;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class CustomModeItem : ContentView
    {
        public CustomModeItem()
        {
            InitializeComponent();
        }

        async void Edit_Tapped(object sender, EventArgs e)
        {
            var id = ((CustomMode)BindingContext).Id;
            // The editor gets a flag set only for the mode whose Id is 1.
            await Navigation.PushModalAsync(new CustomModeEdit(id == 1) { BindingContext = BindingContext });
        }


        public void RefreshSwitch()
        {
            var contextValue = ((CustomMode)BindingContext).IsEnabled;

                // This sets the switch from the bound mode's IsEnabled value.
                ModeSwitch.IsToggled = contextValue;
        }
         private void Mode_Toggled(object sender, ToggledEventArgs e)
         {
             App.Locator.CustomModes.ModeToggled.Execute(BindingContext);


         }
    }
}
