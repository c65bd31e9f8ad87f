/*
 * Content view whose markup bindings resolve against `App.Locator.Feedback`.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class GoProView : ContentView
    {
        public GoProView()
        {
            InitializeComponent();
            // Children built by `InitializeComponent` inherit this binding context.
            BindingContext = App.Locator.Feedback;
        }
    }
}
