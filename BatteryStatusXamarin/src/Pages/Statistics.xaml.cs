/*
 * Builds the page from XAML, binds the shared Stats view model, then has it fill its rows.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
    public partial class Statistics : ContentPage
    {
        public Statistics()
        {
            InitializeComponent();
            BindingContext = App.Locator.Stats;
            App.Locator.Stats.LoadStats();
        }
    }
}
