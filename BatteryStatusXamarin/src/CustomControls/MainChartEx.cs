/*
 * A Syncfusion SfChart extended with two bindable settings, a preview flag and a history data
 * type. The chart stores them for bindings and other code to read and adds no behaviour of its
 * own.
 */
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;

namespace BatteryStatusXamarin.CustomControls
{
    public class MainChartEx : SfChart
    {
        #region Business Logic

        /// <summary>
        /// False by default.
        /// </summary>
        public static BindableProperty IsPreviewProperty = BindableProperty.Create<MainChartEx, bool>(o => o.IsPreview, false);

        public bool IsPreview
        {
            get
            {
                return (bool)GetValue(IsPreviewProperty);
            }
            set
            {
                SetValue(IsPreviewProperty, value);
            }
        }

        /// <summary>
        /// Defaults to HistoryChartDataType.Percentage when not bound or set.
        /// </summary>
        public static BindableProperty HistoryChartDataTypeProperty = BindableProperty.Create<MainChartEx, HistoryChartDataType>(o => o.HistoryChartDataType, HistoryChartDataType.Percentage);

        public HistoryChartDataType HistoryChartDataType
        {
            get
            {
                return (HistoryChartDataType)GetValue(HistoryChartDataTypeProperty);
            }
            set
            {
                SetValue(HistoryChartDataTypeProperty, value);
            }
        }

        #endregion
    }
}
