/*
 * Builds a compiled-XAML page bound to App.Locator.Activity that reports its type name to two
 * dependency services when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BatteryStatusXamarin.Services;
using Shared.Services;

namespace BatteryStatusXamarin.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationTests : ContentPage
    {
        public CalibrationTests()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this object.
            BindingContext = App.Locator.Activity;

            // Uses the runtime type, so a subclass would report its own name.
            string pageName = GetType().Name;
            DependencyService.Get<IAppInfo>().Trait(pageName);
            DependencyService.Get<IAnalyticsManager>().SetPage(pageName);
        }
    }
}
