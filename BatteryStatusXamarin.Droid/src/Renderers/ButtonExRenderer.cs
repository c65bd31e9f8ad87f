/*
 * Sets the native button's padding from the shared ButtonEx element. At creation the padding
 * depends on the device idiom, and after that it follows any change to Padding.
 */
using Android.Content;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ButtonEx), typeof(ButtonExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    /// <summary>
    /// Tablets always get 24 px side padding; phones get the element's Padding, but only when its
    /// bottom is non-zero.
    /// </summary>
    public class ButtonExRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // A null Element means there is nothing to read padding from.
            if (Element == null)
            {
                return;
            }

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Only the left and right padding change, while the native top and bottom are
                // kept. The 24 is raw pixels and is not scaled by density.
                Control.SetPadding(24, Control.PaddingTop, 24, Control.PaddingBottom);
            }
            else
            {
                var customButton = Element as ButtonEx;

                // A zero bottom counts as no padding set, so Padding (10, 10, 10, 0) is ignored
                // and the native defaults stay.
                if(customButton.Padding.Bottom != 0)
                {
                    // The casts drop fractions, so Forms values are used as pixel counts and 8.7
                    // becomes 8.
                    Control.SetPadding((int)customButton.Padding.Left, (int)customButton.Padding.Top, (int)customButton.Padding.Right, (int)customButton.Padding.Bottom);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // After creation, any Padding change is applied as is on every idiom, overriding the
            // tablet padding.
            if (e.PropertyName == "Padding")
            {
                var customButton = Element as ButtonEx;

                if (customButton != null)
                {
                    Control.SetPadding((int)customButton.Padding.Left, (int)customButton.Padding.Top, (int)customButton.Padding.Right, (int)customButton.Padding.Bottom);
                }
            }
        }
    }
}
