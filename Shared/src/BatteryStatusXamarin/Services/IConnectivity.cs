using BatteryStatusXamarin.Helpers;
using System;

namespace BatteryStatusXamarin.Services
{
    /// <summary>
    /// Numbers follow Android network type constants and are not contiguous.
    /// </summary>
    public enum ConnectivityType
    {
        Bluetooth = 7,
        Dummy = 8,
        Ethernet = 9,
        Mobile = 0,
        MobileDun = 4,
        MobileHipri = 5,
        MobileMms = 2,
        MobileSupl = 3,
        Vpn = 17,
        Wifi = 1,
        Wimax = 6
    }

    public interface IConnectivity
    {
        bool Connected { get; }
        ConnectivityType ConnType { get; }

        bool IsConnected();
        bool IsWifiConnected();
        bool IsMobileConnected();

        /// <summary>
        /// Returns the type of the active Network type.
        /// null if no connectivity.
        /// </summary>
        ConnectivityType? GetActiveNetworkType();

        /// <summary>
        /// Returns the Subtype of the active Network type.
        /// </summary>
        ConnectivityType? GetActiveNetworkSubtype();

        event EventHandler<EventArgs<Tuple<bool, ConnectivityType>>> OnNetworkChanged;
    }
}
