/*
 * Hooks the native Syncfusion chart's LabelsGenerated event and rewrites each generated label in
 * place before it is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Syncfusion.SfChart.XForms.Droid;
using BatteryStatusXamarin.Droid.Renderers;
using Com.Syncfusion.Charts;
using Syncfusion.SfChart.XForms;
using BatteryStatusXamarin.CustomControls;

[assembly: ExportRenderer(typeof(HourlyChart), typeof(HourlyChartRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    /// <summary>
    /// Appends "%, H:00" to each label, using the point index as the hour, so index 5 with label
    /// "80" reads "80%, 5:00".
    /// </summary>
    public class HourlyChartRenderer : SfChartRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
        {
            base.OnElementChanged(e);

            // The handler is attached only once the native chart exists.
            if (Control != null)
            {
                Control.LabelsGenerated += nativeControl_LabelsGenerated;
            }
        }

        private void nativeControl_LabelsGenerated(object sender, Com.Syncfusion.Charts.SfChart.LabelsGeneratedEventArgs e)
        {
            var chartPointInfos = e.P1;

            for (int i = 0; i < chartPointInfos.Count; i++)
            {
                var info = chartPointInfos[i];

                // The generated text is kept as the value, and the index is printed as is with no
                // wrap. The first point therefore reads "…%, 0:00", and a 25th point would read
                // "24:00".
                info.Label = info.Label + string.Format("%, {0}:00", info.DataPointIndex);
            }
        }
    }
}
