/*
 * Code-behind for a reusable content view whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class ActivityItemView : ContentView
    {
		public ActivityItemView ()
		{
			// Builds the XAML-declared child elements; named elements are null before this call.
			InitializeComponent();
		}
    }
}
