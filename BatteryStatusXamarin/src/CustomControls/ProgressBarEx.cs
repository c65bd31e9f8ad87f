/*
 * A View-based progress bar that exposes a two-way bindable Color.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class ProgressBarEx : View
    {
        #region Properties

        /// <summary>
        /// The default colour is white, parsed from hex each time this static field is initialised.
        /// </summary>
        public static BindableProperty ColorProperty =
            BindableProperty.Create((ProgressBarEx o) => o.Color, Color.FromHex("#ffffff"), BindingMode.TwoWay, null);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        #endregion Properties
    }
}
