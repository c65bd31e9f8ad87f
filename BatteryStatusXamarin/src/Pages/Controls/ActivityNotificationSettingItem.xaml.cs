/*
 * Code-behind for a content view whose only work is loading its XAML-defined layout on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class ActivityNotificationSettingItem : ContentView
    {
        public ActivityNotificationSettingItem()
        {
            InitializeComponent();
        }
    }
}
