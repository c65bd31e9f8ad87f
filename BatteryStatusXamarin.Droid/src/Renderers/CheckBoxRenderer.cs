/*
 * Renders the shared CheckBox as a native Android CheckBox and keeps Text and IsChecked matched
 * between the two. Element changes reach the native box through OnElementPropertyChanged, and
 * native taps reach the element through OnCheckedChange. Each element change builds a fresh native
 * box.
 */
using Android.Content;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using CheckBox = BatteryStatusXamarin.CustomControls.CheckBox;

[assembly: ExportRenderer(typeof(CheckBox), typeof(CheckBoxRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    /// <summary>
    /// Wraps a native Android CheckBox in white text and keeps IsChecked synced in both directions
    /// with the Forms element.
    /// </summary>
    public class CheckBoxRenderer : ViewRenderer<BatteryStatusXamarin.CustomControls.CheckBox, global::Android.Widget.CheckBox>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<BatteryStatusXamarin.CustomControls.CheckBox> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The handler is detached from the old native box before it is replaced, so the
                // old box can no longer write into the element.
                Control.CheckedChange -= OnCheckedChange;
            }

            global::Android.Widget.CheckBox checkBox = new global::Android.Widget.CheckBox(Context);

            if (Element != null)
            {
                checkBox.SetText(Element.Text, global::Android.Widget.TextView.BufferType.Normal);
                // The starting state is copied before the handler is attached, so this assignment
                // does not write back into the element.
                checkBox.Checked = Element.IsChecked;
            }

            // The text color is fixed at white and does not depend on the element.
            checkBox.SetTextColor(Color.White.ToAndroid());

            // Native toggles flow back to the element; when the element then raises IsChecked,
            // setting the same value on Control again causes no loop.
            checkBox.CheckedChange += OnCheckedChange;

            SetNativeControl(checkBox);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Property events can arrive before the native box exists or after the element has
            // been detached.
            if (Element == null || Control == null)
            {
                return;
            }

            if (e.PropertyName == BatteryStatusXamarin.CustomControls.CheckBox.TextProperty.PropertyName)
            {
                Control.SetText(Element.Text, global::Android.Widget.TextView.BufferType.Normal);
            }
            else if (e.PropertyName == BatteryStatusXamarin.CustomControls.CheckBox.IsCheckedProperty.PropertyName)
            {
                Control.Checked = Element.IsChecked;
            }
        }

        void OnCheckedChange(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            // A toggle that arrives after the element is detached is dropped.
            if (Element != null)
            {
                Element.IsChecked = e.IsChecked;
            }
        }
    }
}
