/*
 * Code-behind for a Xamarin.Forms content view whose only work is building its XAML-declared
 * layout.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class ScheduledModeItem : ContentView
    {
        public ScheduledModeItem()
        {
            InitializeComponent();
        }
    }
}
