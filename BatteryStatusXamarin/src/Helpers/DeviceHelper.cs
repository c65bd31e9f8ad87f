/*
 * Classifies the screen through the IDisplay service: a device is a phone only when Xamarin
 * reports the phone idiom and its shorter side is under 560 dp, otherwise a tablet. The
 * orientation checks read the display directly.
 */
using BatteryStatusXamarin.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Helpers
{
    public static class DeviceHelper
    {
        public static DeviceType GetDeviceType()
        {
            var display = DependencyService.Get<IDisplay>();
            var minSide = display.WidthDp > display.HeightDp ? display.HeightDp : display.WidthDp;

            if (Device.Idiom == TargetIdiom.Phone && minSide < 560)
            {
                return DeviceType.Phone;
            }
            return DeviceType.Tablet;
        }

        public static bool IsPhone()
        {
            var display = DependencyService.Get<IDisplay>();
            var minSide = display.WidthDp > display.HeightDp ? display.HeightDp : display.WidthDp;

            return Device.Idiom == TargetIdiom.Phone && minSide < 560;
        }

        /// <summary>
        /// Unlike the parameterless overload, this ignores the idiom; a 600×400 dp display counts
        /// as a phone here.
        /// </summary>
        public static bool IsPhone(IDisplay display)
        {
            var minSide = display.WidthDp > display.HeightDp ? display.HeightDp : display.WidthDp;

            return minSide < 560;
        }

        public static bool IsPortrait()
        {
            return DependencyService.Get<IDisplay>().Orientation == Orientation.Portrait;
        }
        public static bool IsLandscape()
        {
            return DependencyService.Get<IDisplay>().Orientation == Orientation.Landscape;
        }

        /// <summary>
        /// Only the width is tested, not the shorter side.
        /// </summary>
        public static bool IsSmallSceen()
        {
            var display = DependencyService.Get<IDisplay>();

            return display.WidthDp < 350;
        }
    }
}
