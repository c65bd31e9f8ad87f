/*
 * Identifies the settings, screens and custom modes used by ISettingsService.
 */
using Shared.Resources;

namespace Shared.Model
{
    public enum SettingShortcut
    {
        /// <summary>
        /// Only Wifi has an explicit value and the rest count up from it, so Mode1 is 21 and
        /// Notifications is 32; inserting a member shifts every later value.
        /// </summary>
        Wifi = 0,
        DataConnection,
        Sound,
        Flashlight,
        Bluetooth,
        Sync,
        LocationServices,
        Brightness,
        AutoRotate,
        AirplaneMode,
        SleepTimeout,
        Nfc,
        BatterySaver,
        BatteryUsage,
        InternalStorage,
        ManageApplications,
        Accessibility,
        Dream,
        InputMethod,
        Tethering,
        ModeCurrent,
        Mode1,
        Mode2,
        Mode3,
        Mode4,
        Mode5,
        Mode6,
        Mode7,
        Mode8,
        Mode9,
        Mode10,
        Reminders,
        Notifications
    }
}
