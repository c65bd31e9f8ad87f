/*
 * Code-behind for the feedback page: the constructor builds the XAML, stores itself as the static
 * instance, then asks the locator's view models to set up the page.
 */
using BatteryStatusXamarin.Pages.Controls;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class Feedback
    {
        private static Feedback _instance;

        public static Feedback Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        public Feedback()
        {
            InitializeComponent();
            // Each new page replaces the stored instance, so Instance returns the most recently
            // constructed page.
            _instance = this;
            App.Locator.Feedback.InitFeedbackPage();
            App.Locator.Main.HideFeedback();
        }
    }
}
