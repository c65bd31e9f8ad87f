/*
 * Lists battery notification kinds: low, full, drain, charging started and finished.
 */
namespace Shared.Model
{
    public enum NotificationType
    {
        BatteryLow = 0,
        BatteryFull = 1,
        BatteryDrain = 2,
        StartedCharging = 3,
        FinishedCharging = 4
    }
}
