/*
 * Replaces a ProgressBarEx with a native indeterminate Android ProgressBar. The bar is sized from
 * the element's requested width and height and tinted with the element's Color.
 */
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Android.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ProgressBar = Android.Widget.ProgressBar;

[assembly: ExportRenderer(typeof(ProgressBarEx), typeof(ProgressBarExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class ProgressBarExRenderer : ViewRenderer<ProgressBarEx, ProgressBar>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBarEx> e)
        {
            base.OnElementChanged(e);
            if (Element == null)
            {
                return;
            }

            ProgressBar progressBar = new ProgressBar(Context);

            // The size defaults to 100 by 100 when a request is -1, the Forms unset value.
            // Requested sizes are passed to LayoutParams as given, so a WidthRequest of 40 gives
            // 40 px.
            int w = 100;
            int h = 100;

            if (Element.WidthRequest != -1)
            {
                w = (int)Element.WidthRequest;
            }
            if (Element.HeightRequest != -1)
            {
                h = (int)Element.HeightRequest;
            }

            progressBar.LayoutParameters = new ViewGroup.LayoutParams(w, h);
            // SrcIn keeps the spinner drawable's shape and replaces its colour with the element's
            // Color.
            progressBar.IndeterminateDrawable.SetColorFilter(Element.Color.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
            progressBar.Indeterminate = true;

            SetNativeControl(progressBar);
        }
    }
}
