/*
 * Queries whether location, Bluetooth and music playback are currently active.
 */
using BatteryStatusXamarin.Helpers;

namespace BatteryStatusXamarin.Services
{
    public interface IServiceManager
    {
        bool IsLocationEnabled();
        bool IsBluetoothEnabled();
        bool IsMusicPlaying();
    }
}
