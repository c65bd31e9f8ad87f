/*
 * Rewrites the axis labels that the native Syncfusion chart generates for DischargeSpeedChart.
 * Each label is prefixed with the x value of its data point from the shared charts view model
 * reached through App.Locator. The unit suffix depends on the selected axis type. The handler is
 * attached only once the native control exists.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Syncfusion.SfChart.XForms.Droid;
using BatteryStatusXamarin.Droid.Renderers;
using Com.Syncfusion.Charts;
using Syncfusion.SfChart.XForms;
using BatteryStatusXamarin.CustomControls;

[assembly: ExportRenderer(typeof(DischargeSpeedChart), typeof(DischargeSpeedChartRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class DischargeSpeedChartRenderer : SfChartRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.LabelsGenerated += nativeControl_LabelsGenerated;
            }
        }

        private void nativeControl_LabelsGenerated(object sender, Com.Syncfusion.Charts.SfChart.LabelsGeneratedEventArgs e)
        {
            var chartPointInfos = e.P1;

            // For example, with x value 80, generated label "12" and axis index 0, the result is
            // "80%: 12" followed by MinuteFirstLetter. Any other index gives "80%: 12% / "
            // followed by HourFirstLetter.
            for (int i = 0; i < chartPointInfos.Count; i++)
            {
                var info = chartPointInfos[i];
                string postfix = "%";
                // DataPointIndex is used as an index into ChartChargingSpeedItems, so that
                // collection must match the series the chart is drawing. The point whose x value
                // equals the BatteryFull text gets no "%" after it.
                if (App.Locator.Charts.ChartChargingSpeedItems[info.DataPointIndex].XValue.ToString() == Shared.Resources.AppResources.BatteryFull)
                {
                    postfix = "";
                }
                if (App.Locator.Charts.ChartChargingSpeedAxisTypeSelectedIndex == 0)
                {
                    info.Label = string.Format("{0}{1}: {2}{3}", App.Locator.Charts.ChartChargingSpeedItems[info.DataPointIndex].XValue, postfix, info.Label, Shared.Resources.AppResources.MinuteFirstLetter);
                }
                else
                {
                    info.Label = string.Format("{0}{1}: {2}% / {3}", App.Locator.Charts.ChartChargingSpeedItems[info.DataPointIndex].XValue, postfix, info.Label, Shared.Resources.AppResources.HourFirstLetter);
                }
            }
        }
    }
}
