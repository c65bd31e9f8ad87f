/*
 * Builds the feedback page, binds it to the shared feedback view model from App.Locator, and
 * reports its runtime type name to two dependency services.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
	public partial class SendFeedback : ContentPage
    {
	    public SendFeedback()
        {
            InitializeComponent();
            BindingContext = App.Locator.Feedback;
            // GetType() returns the runtime type, so a subclass would report its own name.
            var pageName = GetType().Name;
            DependencyService.Get<Services.IAppInfo>().Trait(pageName);
            DependencyService.Get<Shared.Services.IAnalyticsManager>().SetPage(pageName);
        }
    }
}
