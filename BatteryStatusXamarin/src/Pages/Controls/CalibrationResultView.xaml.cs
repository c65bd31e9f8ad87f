/*
 * Code-behind for a Xamarin.Forms content view whose constructor only builds the layout declared
 * in its XAML.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class CalibrationResultView : ContentView
    {
        public CalibrationResultView()
        {
            InitializeComponent();
        }
    }
}
