/*
 * Tightens the line spacing of LabelEx text to 0.9 times normal, with no extra spacing added.
 */
using Android.Content;
using Android.Graphics;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LabelEx), typeof(LabelExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class LabelExRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            Control.SetLineSpacing(0, 0.9f);
        }

        /// <summary>
        /// The 0.9 multiplier is applied again after every measure pass, so it is in place each
        /// time layout runs, not only when the element is first attached.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            Control.SetLineSpacing(0, 0.9f);
        }
    }
}
