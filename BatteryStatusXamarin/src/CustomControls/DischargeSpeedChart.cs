/*
 * An SfChart subclass whose only constructor just calls the base.
 */
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;

namespace BatteryStatusXamarin.CustomControls
{
    public class DischargeSpeedChart : SfChart
    {
        public DischargeSpeedChart() : base()
        {

        }
    }

}
