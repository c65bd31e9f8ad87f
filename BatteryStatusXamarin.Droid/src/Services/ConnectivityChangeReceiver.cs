/*
 * Registers itself with the application context for connectivity-change broadcasts and forwards
 * each one to a Connectivity instance. Start and Stop use the _started flag so that repeated
 * registration or unregistration does nothing. OnReceive writes Connected before ConnType, the
 * order the Connectivity setters need to raise a single event.
 */
using Android.Content;
using Android.App;
using Android.Net;

namespace BatteryStatusXamarin.Droid.Services
{
    public class ConnectivityChangeReceiver : BroadcastReceiver
    {
        bool _started;
        Connectivity _connectivity;

        public ConnectivityChangeReceiver(Connectivity conn)
        {
            _connectivity = conn;
        }

        public virtual bool Start()
        {
            if (_started)
            {
                return true;
            }

            // RegisterReceiver returns null when no sticky broadcast exists. The receiver is
            // registered all the same, so _started is set and Stop unregisters it.
            var intent = Application.Context.RegisterReceiver(this, this.Filter);
            _started = true;
            if (intent == null)
            {
                // False means only that no sticky broadcast was returned, not that registration
                // failed.
                return false;
            }

            return true;
        }

        public virtual void Stop()
        {
            if (!_started)
            {
                return;
            }

            // Guarded by _started because Android throws when unregistering a receiver that is not
            // registered.
            Application.Context.UnregisterReceiver(this);
            _started = false;
        }

        IntentFilter Filter
        {
            get
            {
                var filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");

                return filter;
            }
        }
        
        public override void OnReceive(Context context, Intent intent)
        {
            // A missing extra defaults to false, so the broadcast is treated as connected.
            bool noConnectivity = intent.GetBooleanExtra("noConnectivity", false);

            int networkTypeInt = intent.GetIntExtra("networkType", -1);

            ConnectivityType networkType = ConnectivityType.Dummy;
            // An absent network type (-1) maps to Dummy; any other value is cast numerically from
            // Android's enum into the shared one.
            if (networkTypeInt != -1)
                networkType = (ConnectivityType)networkTypeInt;

            _connectivity.Connected = !noConnectivity;
            _connectivity.ConnType = (BatteryStatusXamarin.Services.ConnectivityType)networkType;
        }
    }
}
