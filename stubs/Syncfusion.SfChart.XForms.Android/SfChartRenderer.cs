// Stand-in for Syncfusion SfChart's Xamarin.Forms renderer for Android: gives a Forms chart its native chart; no drawing.
using Xamarin.Forms.Platform.Android;
using NativeChart = Com.Syncfusion.Charts.SfChart;

namespace Syncfusion.SfChart.XForms.Droid
{
    public class SfChartRenderer : ViewRenderer<Syncfusion.SfChart.XForms.SfChart, NativeChart>
    {
        public SfChartRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new NativeChart(Context) { PrimaryAxis = e.NewElement.PrimaryAxis != null ? new Com.Syncfusion.Charts.ChartAxis() : null });
        }
    }
}
