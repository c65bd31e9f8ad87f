/*
 * Loads the view's XAML layout, then binds it to the Feedback object supplied by App.Locator.
 */
using Xamarin.Forms;

using BatteryStatusXamarin.CustomControls;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class FeedbackView : ContentView
    {
        public FeedbackView()
        {
            InitializeComponent();

            BindingContext = App.Locator.Feedback;
        }
    }
}
