/*
 * Static slots holding one shared BatteryStatusReceiver and a notification id.
 */
namespace BatteryStatusXamarin.Droid
{
    public static class BroadcastManager
    {
        public static BatteryStatusReceiver BSReceiverInstance;

        public static int NotificationId = 3;
    }
}
