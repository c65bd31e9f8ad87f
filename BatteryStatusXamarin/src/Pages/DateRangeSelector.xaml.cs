/*
 * Modal page where the user picks a custom start and end date for the main chart. It binds to the
 * shared MainChart object, reports its page name to app info and analytics, and sets the limits on
 * both date pickers. It sizes the top bar by locale and by phone orientation. Cancel and OK close
 * the modal and then run that object's cancel or OK command, and the hardware back button also
 * runs cancel.
 */
using System;
using BatteryStatusXamarin.Helpers;
using Shared.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using BatteryStatusXamarin.Services;
using System.Threading.Tasks;

namespace BatteryStatusXamarin.Pages
{
    public partial class DateRangeSelector : ContentPage
    {
        public DateRangeSelector()
        {
            InitializeComponent();

            // The buttons below run commands on this same MainChart object.
            BindingContext = App.Locator.MainChart;


            var pageName = GetType().Name;
            DependencyService.Get<IAppInfo>().Trait(pageName);
            DependencyService.Get<IAnalyticsManager>().SetPage(pageName);

            datePickerStart.MinimumDate = new DateTime(2015, 1, 1);
            datePickerStart.MaximumDate = DateTime.Now.AddDays(-1);

            // The end picker can never precede 2 January 2015, and the start picker stops at
            // yesterday, so the end can always be a later day.
            datePickerEnd.MinimumDate = datePickerStart.MinimumDate.AddDays(1);
            datePickerEnd.MaximumDate = DateTime.Now;

            InitializeUI();
        }

        void InitializeUI()
        {
            // The layout is posted to the main thread, so the awaited polling below does not block
            // the constructor.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var display = DependencyService.Get<IDisplay>();
                // A locale such as "ja-JP" matches in any case and gets the narrower 100-unit app
                // name column.
                var isLangJa = DependencyService.Get<IDevice>().GetLocale().ToLower().StartsWith("ja");
                if (isLangJa)
                {
                    appNameGrid.WidthRequest = 100;
                }
                else
                {
                    appNameGrid.WidthRequest = 130;
                }

                if (DeviceHelper.IsPhone() && DeviceHelper.IsLandscape())
                {
                    TopBarNormalLandscape.IsVisible = true;
                    // 방향 변화 감지
                    while (display.Orientation == Orientation.Portrait)
                    {
                        // The loop polls every 10 ms with no timeout.
                        await Task.Delay(10);
                    }

                    // The longer display side is used; at 1920 the background is 218 high, and at
                    // 960 it is 109.
                    var size = (display.WidthDp > display.HeightDp) ? display.WidthDp : display.HeightDp;

                    TopBgImg.WidthRequest = size;
                    TopBgImg.HeightRequest = 218d * size / 1920d;

                    var paddingRatio = 449d / 1920d;
                    var panelW = size * paddingRatio;
                    var w = 449d;
                    var h = 218d;
                    // The panel keeps the 449:218 ratio, so at size 960 it is 224.5 wide and 109
                    // high.
                    var panelH = panelW * h / w;
                    TopBgRight3Img.WidthRequest = panelW;
                    TopBgRight3Img.HeightRequest = panelH;
                    RightPanel.HeightRequest = panelH;
                }
                else
                {
                    TopBarView.IsVisible = true;
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The cancel command runs before the default back handling.
            App.Locator.MainChart.CustomDateCancelCmd.Execute(null);
            return base.OnBackButtonPressed();
        }

        async void CancelClicked(object sender, EventArgs args)
        {
            // The modal is popped first, and the command runs only after the pop completes.
            await Navigation.PopModalAsync();
            App.Locator.MainChart.CustomDateCancelCmd.Execute(null);
        }

        async void OkClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
            App.Locator.MainChart.CustomDateOkCmd.Execute(null);
        }
    }
}
