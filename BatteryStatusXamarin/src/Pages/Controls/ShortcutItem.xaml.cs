/*
 * Reusable content view whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;
using BatteryStatusXamarin.ViewModel;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class ShortcutItem : ContentView
    {
        public ShortcutItem ()
        {

            // Builds the child controls declared in the paired XAML file.
            InitializeComponent();

        }
    }
}
