/*
 * Gives the GridEx element a reference to the renderer's native Android ViewGroup, so shared code
 * can reach the platform view.
 */
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(GridEx), typeof(GridExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class GridExRenderer : ViewRenderer<Xamarin.Forms.Grid, Android.Views.View>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Grid> e)
        {
            base.OnElementChanged(e);
            // Element is null when the renderer is being detached, so there is nothing to hand the
            // view to.
            if (Element == null)
            {
                return;
            }

            (Element as BatteryStatusXamarin.CustomControls.GridEx).ViewGroup = ViewGroup;
        }
        /// <summary>
        /// The reference is assigned again after every property change, so the element keeps
        /// pointing at the renderer's current ViewGroup.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            (Element as BatteryStatusXamarin.CustomControls.GridEx).ViewGroup = ViewGroup;
        }
    }
}
