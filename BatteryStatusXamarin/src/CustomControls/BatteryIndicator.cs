/*
 * A bindable view that carries a battery percentage and an indicator width and height. It declares
 * no drawing of its own, only the three values.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class BatteryIndicator : View
	{
        public BatteryIndicator()
            : base()
        {
        }

        /// <summary>
        /// Defaults to 50 when never set. The property does not clamp the value to 0–100.
        /// </summary>
        public static readonly BindableProperty BatteryPercentProperty = BindableProperty.Create<BatteryIndicator, int>(p => p.BatteryPercent, 50);

        public int BatteryPercent
        {
            get { return (int)GetValue(BatteryPercentProperty); }
            set { SetValue(BatteryPercentProperty, value); }
        }

        /// <summary>
        /// Both size properties default to -1 until they are bound or set.
        /// </summary>
        public static readonly BindableProperty IndicatorWidthProperty = BindableProperty.Create<BatteryIndicator, double>(p => p.IndicatorWidth, -1);

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public static readonly BindableProperty IndicatorHeightProperty = BindableProperty.Create<BatteryIndicator, double>(p => p.IndicatorHeight, -1);

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }
    }
}
