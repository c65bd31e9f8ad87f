/*
 * Code-behind for a page that, on construction, stores itself as the static instance, binds to the
 * locator's Feedback view model, and passes its type name to two services resolved through
 * DependencyService.
 */
using BatteryStatusXamarin.Ads;
using BatteryStatusXamarin.Pages.Controls;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.ViewModel;
using GalaSoft.MvvmLight.Command;
using Shared.Resources;
using Shared.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BatteryStatusXamarin.Pages {
    public partial class ShareReview {
        private static ShareReview _instance;

        public static ShareReview Instance {
            get => _instance;
            private set => _instance = value;
        }


        public ShareReview() {
            InitializeComponent();
            // Each construction overwrites this, so Instance refers to the most recently built
            // page.
            _instance = this;

            BindingContext = App.Locator.Feedback;

            // The type name, "ShareReview" for this class, is the page identifier sent to both
            // services.
            var name = GetType().Name;
            DependencyService.Get<BatteryStatusXamarin.Services.IAppInfo>().Trait(name);
            DependencyService.Get<Shared.Services.IAnalyticsManager>().SetPage(name);
        }
    }
}
