/*
 * Reads battery values from a battery-status Intent. Each getter pulls one extra and turns it into
 * a level, an enum or a scaled number, with -1 used as the "not available" value. The level can
 * also come from a text file, but only when the stored "UseOnePercentHack" setting is true. If
 * that file read fails, the level falls back to the Intent's level and scale extras.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using BatteryStatusXamarin.Services;
using Java.IO;
using Shared.Helpers;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class BatteryInfo
    {
        #region Battery Level

        /// <summary>
        /// File read by GetBatteryPercentFromHack. Its trimmed text must parse as an integer from 1
        /// to 100 to be used as the level.
        /// </summary>
        static string path = "/sys/class/power_supply/battery/charge_counter";

        public static int GetMonitorLevel(Intent intent)
        {
            // Stays -1 when the setting is off or the file gives nothing usable, which makes the
            // Intent branch below run.
            var monitorLevel = -1;

            if (UseOnePercentHack())
            {
                // Read Battery Level from File Descriptor
                monitorLevel = GetBatteryPercentFromHack();
            }

            if (monitorLevel == -1)
            {
                //hardware information
                var rawlevel = intent.GetIntExtra("level", -1);
                var scale = intent.GetIntExtra("scale", -1);

                // Integer division gives a whole percentage, e.g. level 57 with scale 200 gives
                // 5700 / 200 = 28. A missing extra or a scale of 0 leaves -1.
                if (rawlevel >= 0 && scale > 0)
                {
                    // Return percentage
                    return (rawlevel*100/scale);
                }
            }

            return monitorLevel;
        }

        private static int GetBatteryPercentFromHack()
        {
            if (!System.IO.File.Exists(path))
            {
                return -1;
            }

            var chargeLine = "";

            // Read contents from file
            try
            {
                // Read errors are swallowed. The string then stays empty, fails to parse and
                // yields -1.
                chargeLine = System.IO.File.ReadAllText(path);
            }
            catch
            {
                // ignored
            }

            if (chargeLine == null)
            {
                return -1;
            }

            chargeLine = chargeLine.Trim();

            var newLevel = -1;

            if (!int.TryParse(chargeLine, out newLevel))
            {
                return -1;
            }

            // Zero and values above 100 are rejected, so the caller falls back to the Intent.
            if (newLevel <= 0 || newLevel > 100)
            {
                return -1;
            }
            else
            {
                return newLevel;
            }
        }

        #endregion

        #region Power source

        public static PowerSource GetPowerSource(Intent intent)
        {
            var pluggedValue = intent.GetIntExtra("plugged", -1);

            // Plug codes other than 1, 2 and 4, including -1 for a missing extra, are reported as
            // battery.
            switch (pluggedValue)
            {
                case 1: return PowerSource.AC;
                case 2: return PowerSource.USB;
                case 4: return PowerSource.Wireless;

                default: return PowerSource.Battery;
            }
        }

        #endregion

        #region Charging State

        public static ChargingState GetChargingStateInternal(Intent intent)
        {
            // A missing extra or any other status code maps to Unknown.
            switch (intent.GetIntExtra("status", -1))
            {
                case 2: return ChargingState.Charging;
                case 3: return ChargingState.Discharging;
                case 5: return ChargingState.Full;
                case 4: return ChargingState.NotCharging;

                default: return ChargingState.Unknown;
            }
        }

        #endregion

        #region Battery Temperature

        public static double GetTemperature(Intent intent)
        {
            var rawTemp = intent.GetIntExtra("temperature", -1);

            if (rawTemp != -1)
            {
                // Divides by ten, e.g. 312 gives 31.2. A missing extra stays -1.
                return rawTemp/10.0;
            }
            
            return -1;
        }

        #endregion

        #region Battery Voltage

        public static double GetVoltage(Intent intent)
        {
            var rawVol = intent.GetIntExtra("voltage", -1);

            if (rawVol != -1)
            {
                // Divides by 1000, e.g. 4123 gives 4.123. A missing extra stays -1.
                return rawVol/1000.0;
            }

            return -1;
        }

        #endregion

        #region Battery Technology

        public static string GetTechnology(Intent intent)
        {
            // Null when the Intent carries no technology extra.
            return intent.GetStringExtra ("technology");
        }

        #endregion

        #region Battery Health

        public static int GetHealth(Intent intent)
        {
            // Returns the raw health code without mapping it, or -1 when it is absent.
            return intent.GetIntExtra ("health", -1);
        }
        #endregion

        // ===================================
        // Database Queries
        // ====================================
        private static bool UseOnePercentHack()
        {
            // Locking the shared connection serialises this read with other code that locks the
            // same object. A missing setting reads as false.
            lock (DbConnection.Connection)
            {
                return DbHelper.GetSetting(DbConnection.Connection, "UseOnePercentHack", false);
            }
        }
    }
}
