/*
 * The renderer is registered for the base Label type, so every Forms Label on Android gets a
 * native text view that reserves at least two lines of height, even for one line of text.
 */
using Android.Content;
using Android.Graphics;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(LabelEx2Renderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class LabelEx2Renderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            Control.SetMinLines(2);
        }
    }
}
