/*
 * Lists the four device platforms the app can tell apart.
 */
namespace BatteryStatusXamarin.Enums
{
    public enum DeviceType
    {
        Android,
        Ios,
        WindowsPhone,
        Windows10
    }
}
