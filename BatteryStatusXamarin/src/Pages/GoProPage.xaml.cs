/*
 * Lets the user unlock the full version with a promo code or restore earlier promotions, both
 * keyed to the unique device ID from the platform's IDevice service. Each handler sends its
 * request through BatteryStatusWcf and, on success, updates the stored setting, the
 * App.FullVersion flag and the main view model.
 */
using System;
using Shared.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BatteryStatusXamarin.Services;
using Shared.Helpers;

namespace BatteryStatusXamarin.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoProPage : ContentPage {
        public GoProPage() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            // Disables the submit button when the full version is already active.
            if (App.FullVersion) {
                promoCodeSubmit.IsEnabled = false;
            }

            base.OnAppearing();
        }

        async void promoCodeSubmit_Clicked(object sender, EventArgs e) {
            // full version activation logic
            
            // get device ID
            var deviceId = DependencyService.Get<IDevice>().GetUniqueDeviceId();

            // The integer result selects the outcome: -1 and 0 both unlock, differing only in the
            // alert text; 1 means an invalid code; 2 means an error; any other value matches no
            // case and shows nothing.
            var result = await BatteryStatusWcf.UseCode(promoCodeTxt.Text, deviceId);
            try {
                switch (result) {
                    case -1:
                        // The setting is stored first so the unlock lasts after a restart, then
                        // the in-memory flag and the main view model are updated.
                        DbHelper.SetSetting("FullVersion", true);
                        App.FullVersion = true;
                        App.Locator.Main.ActivateFullVersion();
                        promoCodeSubmit.IsEnabled = false;
                        await DisplayAlert("Done!", "", AppResources.Ok);
                        break;
                    case 0:
                        // Exceptions in this case are swallowed here, so they never reach the
                        // outer catch.
                        try {
                            DbHelper.SetSetting("FullVersion", true);
                            App.FullVersion = true;
                            App.Locator.Main.ActivateFullVersion();
                            promoCodeSubmit.IsEnabled = false;
                            await DisplayAlert("", AppResources.FullVersionActive, AppResources.Ok);
                        } catch (Exception) {
                        }

                        break;
                    case 1:
                        await DisplayAlert("", AppResources.PromoCodeInvalid, AppResources.Ok);
                        break;
                    case 2:
                        await DisplayAlert("", AppResources.PromoCodeError, AppResources.Ok);
                        break;
                }
            }
            catch {
                // Any other exception from the switch shows the same message as result 2.
                await DisplayAlert("", AppResources.PromoCodeError, AppResources.Ok);
            }

        }
        async void restorePromotions_Clicked(object sender, EventArgs e) {
            // get device ID
            var deviceId = DependencyService.Get<IDevice>().GetUniqueDeviceId();
            var result = await BatteryStatusWcf.RestorePromotions(deviceId);
            // The main view model gets the restored list before the alert; an empty list shows the
            // nothing-restored message.
            App.Locator.Main.CheckPromos(result);
            if (result.Count > 0) {
                await DisplayAlert("", AppResources.RestorePurchasesDone, AppResources.Ok); 
            }
            else {
                await DisplayAlert("", AppResources.RestorePurchasesNothing, AppResources.Ok);
            }
        }
    }
}
