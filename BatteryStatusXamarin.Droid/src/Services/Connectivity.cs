/*
 * Wraps Android's ConnectivityManager to answer questions about the active, Wi-Fi and mobile
 * networks, and turns broadcast updates into a change event. A ConnectivityChangeReceiver is
 * created when the first handler subscribes and is stopped when the last handler leaves. On each
 * broadcast it sets Connected and then ConnType on the instance that created it. The ConnType
 * setter raises the static event, so handlers added through any instance hear the change.
 * Connected has to be set before ConnType for a connection change to be reported.
 */
using BatteryStatusXamarin.Services;
using Android.Net;
using Android.Content;
using System;
using BatteryStatusXamarin.Helpers;
using ConnectivityType = BatteryStatusXamarin.Services.ConnectivityType;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.Connectivity))]

namespace BatteryStatusXamarin.Droid.Services
{
    /// <summary>
    /// Network state queries and a change event. The event handler list and the receiver are static
    /// and shared by all instances.
    /// </summary>
    public class Connectivity : IConnectivity
    {
        private ConnectivityManager _connectivityManager;
        private static ConnectivityChangeReceiver _networkMonitor;
        private bool _connected = false;
        private bool _connectedChanged;
        private ConnectivityType _connType;

        public Connectivity()
        {
            // The parameterless constructor, used by dependency resolution, gets the system
            // service from the Forms context; the other constructor uses the context it is given.
            _connectivityManager = (ConnectivityManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.ConnectivityService);
        }

        public Connectivity(Context context)
        {
            _connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
        }

        public bool IsConnected()
        {
            // With no active network the result is false rather than an exception.
            NetworkInfo activeNetworkInfo = _connectivityManager.ActiveNetworkInfo;
            return activeNetworkInfo != null && activeNetworkInfo.IsConnected;
        }

        public ConnectivityType? GetActiveNetworkType()
        {
            NetworkInfo activeNetworkInfo = _connectivityManager.ActiveNetworkInfo;
            if (activeNetworkInfo != null)
                return (ConnectivityType)activeNetworkInfo.Type;
            else
                return null;
        }

        public ConnectivityType? GetActiveNetworkSubtype()
        {
            NetworkInfo activeNetworkInfo = _connectivityManager.ActiveNetworkInfo;
            if (activeNetworkInfo != null)
                return (ConnectivityType)activeNetworkInfo.Subtype;
            else
                return null;
        }

        public bool IsWifiConnected()
        {
            // Queries the Wi-Fi network by type, separately from whichever network is currently
            // active.
            NetworkInfo wifiNetworkInfo = _connectivityManager.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);
            return wifiNetworkInfo != null && wifiNetworkInfo.IsConnected;

        }

        public bool IsMobileConnected()
        {
            NetworkInfo mobileNetworkInfo = _connectivityManager.GetNetworkInfo(Android.Net.ConnectivityType.Mobile);
            return mobileNetworkInfo != null && mobileNetworkInfo.IsConnected;
        }

        public bool Connected
        {
            get
            {
                return _connected;
            }

            // Setting Connected alone never raises the event. The next ConnType set does, also when
            // the type stays the same, and that event carries the current Connected value.
            set
            {
                if (_connected == value)
                    return;

                _connected = value;
                _connectedChanged = true;
            }
        }

        public ConnectivityType ConnType
        {
            get
            {
                return _connType;
            }

            set
            {
                // Returns early only when the type is unchanged and no Connected change is
                // pending. Example: Connected goes from true to false, then ConnType is set to the
                // same type; the pending flag forces an event carrying (false, type) and is then
                // cleared.
                if (_connType == value && !_connectedChanged)
                    return;

                _connType = value;
                _connectedChanged = false;
                onNetworkChanged(this, new EventArgs<Tuple<bool, ConnectivityType>>(new Tuple<bool, ConnectivityType>(_connected, _connType)));
            }
        }

        /// <summary>
        /// Static, so the handler list outlives any single instance and is shared by all of them.
        /// </summary>
        static event EventHandler<EventArgs<Tuple<bool, ConnectivityType>>> onNetworkChanged;
        public event EventHandler<EventArgs<Tuple<bool, ConnectivityType>>> OnNetworkChanged
        {
            add
            {
                // Monitoring starts just before the first handler is added, so every later
                // broadcast already has a subscriber to reach.
                if (onNetworkChanged == null)
                {
                    StartNetworkMonitoring();
                }
                onNetworkChanged += value;
            }
            remove
            {
                onNetworkChanged -= value;

                // Removing the last handler leaves the list null, which stops and drops the shared
                // receiver.
                if (onNetworkChanged == null)
                {
                    StopNetworkMonitoring();
                }
            }
        }

        private void StartNetworkMonitoring()
        {
            // The receiver is static, so it is created only once and reports to the instance that
            // created it.
            if (_networkMonitor != null)
                return;

            _networkMonitor = new ConnectivityChangeReceiver(this);
            _networkMonitor.Start();
        }

        private void StopNetworkMonitoring()
        {
            if (_networkMonitor == null)
                return;

            _networkMonitor.Stop();
            // Clearing the field lets the next first subscriber create a new receiver bound to its
            // own instance.
            _networkMonitor = null;
        }
    }
}
