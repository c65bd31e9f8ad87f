/*
 * Caches battery log rows read from the LogItem table and appends new rows when the battery or
 * radio state changes. WholeLog and LogLastEntries load lazily under a lock on the shared
 * connection, then turn each stored UTC time into local time and fill in a Fahrenheit temperature.
 * AddEntry compares against the last cached entry, writes a new row only on a change, and appends
 * it to the cached whole log. ReloadWholeLog replaces that cache from the database.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using BatteryStatusXamarin.Droid.Services;
using Shared.Model;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class LogHelperDroid
    {
        private static List<LogItem> _wholeLog;
        private static List<LogItem> _logLastEntries;

        public static List<LogItem> WholeLog
        {
            get
            {
                if (_wholeLog==null)
                {
                    // Locking the shared connection object serializes these queries with the
                    // insert in AddEntry.
                    lock (DbConnection.Connection)
                    {
                        _wholeLog=DbConnection.Connection.Query<LogItem>("select * from LogItem order by Time");
                    }
                    foreach (var logItem in _wholeLog)
                    {
                        logItem.Time = logItem.Time.ToLocalTime();
                        // Temperature is converted from Celsius here, so 30 °C gives 30 * 9 / 5 +
                        // 32 = 86 °F.
                        logItem.TemperatureF = logItem.Temperature * 9.0 / 5.0 + 32.0;
                    }
                }
                return _wholeLog;
            }
        }

        public static List<LogItem> LogLastEntries
        {
            get
            {
                // Once the whole log is loaded, it is returned in place of the 50-entry slice.
                if (_wholeLog != null) return _wholeLog;

                if (_logLastEntries == null)
                {
                    lock (DbConnection.Connection)
                    {
                        // The inner query takes the 50 newest rows and the outer one puts them
                        // back in time order, oldest first.
                        _logLastEntries = DbConnection.Connection.Query<LogItem>("select * from (select * from LogItem order by Time desc limit 50) order by Time asc");
                    }
                    foreach (var logItem in _logLastEntries)
                    {
                        logItem.Time = logItem.Time.ToLocalTime();
                        logItem.TemperatureF = logItem.Temperature * 9.0 / 5.0 + 32.0;
                    }
                }
                return _logLastEntries;
            }
        }

        public static LogItem AddEntry(Context context, int level, int powerSource, int chargingState, double voltage, double temperature, int health,bool settingChanged)
        {
            // Reading WholeLog here loads the full table on the first call.
            var lasttransaction = WholeLog.LastOrDefault();
            
            var lastChanged=false;
            if (lasttransaction != null)
            {
                // An unchanged percent, power source and charging state stops here unless
                // settingChanged is set; with no earlier entry, a row is always written.
                if (lasttransaction.Percent == level && lasttransaction.PowerSource == powerSource && lasttransaction.ChargingState == chargingState)
                {
                    if (!settingChanged) return null;
                }
                else
                    lastChanged = true;
            }


            var conn=new Connectivity(context);
            var serviceManager=new ServiceManager(context);

            var net = conn.IsConnected() ? conn.GetActiveNetworkType().ToString() : "";
            var dataEnabled = serviceManager.IsDataConnectionEnabled(context);
            var wifiEnabled = serviceManager.IsWifiEnabled();
            var bluetoothEnabled = serviceManager.IsBluetoothEnabled();
            var locationEnabled = serviceManager.IsLocationEnabled();
            var musicPlaying = serviceManager.IsMusicPlaying();

            // When the battery state is unchanged, the row is still skipped if all five toggles
            // match the last entry.
            if (lasttransaction!=null && !lastChanged && bluetoothEnabled== lasttransaction.BluetoothOn && 
                dataEnabled == lasttransaction.CellularOn && wifiEnabled== lasttransaction.WifiOn &&
                locationEnabled== lasttransaction.LocationOn && musicPlaying== lasttransaction.MusicOn )
                return null;
                
            // Time is stored in UTC and converted to local time only in the cached copy.
            var item=new LogItem
            {
                Time=System.DateTime.UtcNow,
                Percent=level,
                TimeLeft=StatsHelperDroid.RemainingTime(level, 0).Ticks,
                PowerSource=powerSource,
                ChargingState=chargingState,

                BluetoothOn = bluetoothEnabled,
                CellularOn = dataEnabled,
                LocationOn = locationEnabled,
                MusicOn = musicPlaying,
                WifiOn = wifiEnabled,

                Network = net,

                Voltage=voltage,
                Temperature=temperature
            };


            lock (DbConnection.Connection)
            {
                DbConnection.Connection.Insert(item);
            }

            // The new item goes only into the cached whole log, converted the same way as rows
            // loaded from the table.
            if (_wholeLog != null)
            {
                item.Time = item.Time.ToLocalTime();
                item.TemperatureF = item.Temperature * 9.0 / 5.0 + 32.0;

                _wholeLog.Add(item);
            }
            return item;
        }

        public static void ReloadWholeLog()
        {
            lock (DbConnection.Connection)
            {
                _wholeLog = DbConnection.Connection.Query<LogItem>("select * from LogItem order by Time");
            }
            foreach (var logItem in _wholeLog)
            {
                logItem.Time = logItem.Time.ToLocalTime();
                logItem.TemperatureF = logItem.Temperature * 9.0 / 5.0 + 32.0;
            }

            // The 50-entry slice is dropped, so LogLastEntries returns the reloaded whole log
            // while that stays loaded.
            _logLastEntries = null;
        }
    }
}
