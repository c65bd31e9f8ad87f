/*
 * Enum separating phone from tablet; Phone is the zero default.
 */
namespace BatteryStatusXamarin.Helpers
{
    public enum DeviceType
    {
        Phone,
        Tablet,
    }
}
