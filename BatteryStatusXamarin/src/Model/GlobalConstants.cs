/*
 * Shared colours parsed once from hex RGB strings: green, orange and red status colours, plus the
 * settings background and active highlight.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Model
{
    public static class GlobalConstants
    {
        public static readonly Color GreenColor = Color.FromHex("35BD4B");
        public static readonly Color OrangeColor = Color.FromHex("ffc83d");
        public static readonly Color RedColor = Color.FromHex("e5373d");
        public static readonly Color SettingBgColor = Color.FromHex("383838");
        public static readonly Color SettingActiveColor = Color.FromHex("36a4cf");
    }
}
