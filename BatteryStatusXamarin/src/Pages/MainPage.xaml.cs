/*
 * Hosts the main screen. On first appearance it runs the splash work on a background thread. It
 * then returns to the main thread to bind the view model, show the loading indicators in steps,
 * build and deferred-initialise the main content, fade out the loading screen and attach the
 * shared navigation bar. The _initialized flag limits this to the first appearance. The page also
 * offers helpers for hiding ads and for camera and settings permission dialogs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Shared;

using BatteryStatusXamarin.Pages.Controls;

using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

using Syncfusion.SfChart.XForms;

using Shared.Resources;

namespace BatteryStatusXamarin.Pages {
    public partial class MainPage : ContentPage {
        bool _initialized = false;

        public MainPage() {
            InitializeComponent();
        }

        /* EVENTS */
        private async void InitPage() {
            if(!_initialized) {
                // Set before the work starts, so an OnAppearing during startup does not start a
                // second init.
                _initialized = true;
                // The splash work runs off the UI thread, so every view change below is marshalled
                // back through BeginInvokeOnMainThread.
                await Task.Run(async () => {
                    await App.Locator.Main.SplashScreen();

                    Device.BeginInvokeOnMainThread(async () => {
                        BindingContext = App.Locator.Main;

                        LoadingCircle2.Opacity = 1;
                        // Awaiting the delay on the main thread lets the UI loop run, so the
                        // opacity change can draw before the heavier content is built.
                        await Task.Delay(50);

                        App.Locator.Main.MainPage = this;

                        MainContent.Content = new MainPageContent();
                        LoadingCircle3.Opacity = 1;
                        await Task.Delay(50);

                        ((MainPageContent) MainContent.Content).DefferedInit();

                        await LoadingScreen.FadeTo(0, 250);
                        LoadingScreen.IsVisible = false;

                        SetupNavigationBar();
                    });
                });
            }
        }
        private void SetupNavigationBar() {
            if(App.Locator.NavigationBar.View == null) {
                // Only the constructor call matters here; the instance itself is discarded.
                NavigationBar temp = new NavigationBar();
            }

            // The check keeps repeated calls from adding the same view to the grid twice.
            if(!mainGrid.Children.Contains(App.Locator.NavigationBar.View)) {
                mainGrid.Children.Add(App.Locator.NavigationBar.View);
            }
        }
        /// <summary>
        /// Null-conditionals make this a no-op when called before InitPage has created the content.
        /// </summary>
        public void HideAds() {
            ((MainPageContent)MainContent?.Content)?.HideAds();
        }

        /* OTHER */
        protected override void OnAppearing() {
            base.OnAppearing();
            InitPage();
        }
        protected override void OnDisappearing() {
            base.OnDisappearing();
        }
        public void SetChargingMarkers() {
            
        }
        public void HideChargingMarkerTooltips() {
            
        }

        /// <summary>
        /// Returns true only for a granted status; a denial or any thrown exception yields false.
        /// </summary>
        public async Task<bool> CheckCameraPermission() {
            try {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (status != PermissionStatus.Granted) {
                    // The rationale alert is awaited, so it is dismissed before the system request
                    // appears.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera)) {
                        await DisplayAlert(AppResources.Permission, AppResources.PermissionFlashlight, AppResources.Ok);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    status = results[Permission.Camera];
                }

                if (status == PermissionStatus.Granted) {
                    return true;
                }
            }
            catch { }

            return false;
        }
        public async Task DisplaySettingsPermissionDialog() {
            await DisplayAlert(AppResources.Permission, AppResources.PermissionSettings, AppResources.Ok);
        }
    }
}
