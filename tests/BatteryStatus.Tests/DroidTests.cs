/*
 * Checks the Android battery reading and connectivity events against device state that the tests
 * set directly. A static constructor first puts the app on its home screen, then points DbHelper
 * at the shared connection and initialises the database, so both tests start from that state.
 * SetBattery writes the battery values into DeviceState and reads back the sticky battery-changed
 * broadcast, so BatteryInfo parses the same kind of intent it would get on a device. The
 * connectivity test sends broadcasts and drains the queue after each one, so handlers have run
 * before anything is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Services;
using Shared.Helpers;
using Xunit;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// The Android part's own rules on the stand-in device.
    /// </summary>
    public class DroidTests
    {
        static DroidTests()
        {
            StartedApp.UseHome();
            // The connection is assigned before InitializeDb so initialisation works on this
            // shared connection.
            DbHelper.Connection = DbConnection.Connection;
            DbHelper.InitializeDb();
        }

        static Intent SetBattery(int level, int scale, int plugged, int temperature, int voltage)
        {
            DeviceState.SetBattery(level: level, scale: scale, plugged: plugged, temperature: temperature, voltage: voltage);
            // Registering a null receiver for ACTION_BATTERY_CHANGED subscribes to nothing and
            // returns the last sticky intent, so each call gives a snapshot of the values just
            // set.
            return Application.Context.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged));
        }

        [Fact]
        public void BatteryInfoReadsTheBatteryIntent()
        {
            // Level 37 on scale 50 gives 74 %, temperature 315 in tenths gives 31.5, voltage 4200
            // in millivolts gives 4.2, and plugged 4 reads as wireless.
            var intent = SetBattery(37, 50, 4, 315, 4200);
            Assert.Equal(74, BatteryInfo.GetMonitorLevel(intent));
            Assert.Equal(31.5, BatteryInfo.GetTemperature(intent), 6);
            Assert.Equal(4.2, BatteryInfo.GetVoltage(intent), 6);
            Assert.Equal(PowerSource.Wireless, BatteryInfo.GetPowerSource(intent));

            // Plugged values 1, 2 and 0 map to AC, USB and battery.
            Assert.Equal(PowerSource.AC, BatteryInfo.GetPowerSource(SetBattery(100, 100, 1, 250, 4350)));
            Assert.Equal(PowerSource.USB, BatteryInfo.GetPowerSource(SetBattery(5, 100, 2, 250, 3600)));
            Assert.Equal(PowerSource.Battery, BatteryInfo.GetPowerSource(SetBattery(5, 100, 0, 250, 3600)));
        }

        [Fact]
        public void ConnectivityTellsEachChangeOnceAlsoALostNetworkOfTheSameType()
        {
            StartedApp.Start();
            var changes = new List<Tuple<bool, ConnectivityType>>();
            EventHandler<EventArgs<Tuple<bool, ConnectivityType>>> handler = (s, e) => changes.Add(e.Value);
            void Send(ConnectivityType type, bool lost)
            {
                Application.Context.SendBroadcast(new Intent("android.net.conn.CONNECTIVITY_CHANGE").PutExtra("networkType", (int)type).PutExtra("noConnectivity", lost));
                // Runs the queued broadcast so the handlers have fired before the caller asserts.
                DeviceState.RunUntilIdle();
            }

            // The handler leaves through one instance and comes back through another: one receiver.
            var first = new Connectivity(Application.Context);
            var second = new Connectivity(Application.Context);
            first.OnNetworkChanged += handler;
            // Removing a handler that this instance never added must be harmless.
            second.OnNetworkChanged -= handler;
            second.OnNetworkChanged += handler;
            // The lost Wi-Fi broadcast only primes the state, and its entries are cleared so the
            // next check sees just the Mobile change.
            Send(ConnectivityType.Wifi, true);
            changes.Clear();
            Send(ConnectivityType.Mobile, false);
            // A single entry although the handler was added on two instances; noConnectivity false
            // is reported with true as the first item.
            Assert.Equal(new[] { Tuple.Create(true, ConnectivityType.Mobile) }, changes);

            Send(ConnectivityType.Mobile, true);
            // Losing the same network type still raises a change, reported with false.
            Assert.Equal(Tuple.Create(false, ConnectivityType.Mobile), changes[changes.Count - 1]);
            // Detaching stops later broadcasts from reaching this test's list.
            second.OnNetworkChanged -= handler;
        }
    }
}
