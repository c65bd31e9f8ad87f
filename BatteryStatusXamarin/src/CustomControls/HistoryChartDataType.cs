/*
 * Enum that picks which measurement a history chart shows.
 */
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;

namespace BatteryStatusXamarin.CustomControls
{
    public enum HistoryChartDataType
    {
        Percentage,
        Temperature,
        Voltage
    }

}
