/*
 * Describes battery state as level, charging flag, charging state, power source, technology and
 * health, plus events raised when the level or the charger's source and state change. StatsHelper
 * compares LogItem integer fields against PowerSource and ChargingState cast to int, so the
 * numeric values of these two enums must match what the log stores.
 */
using BatteryStatusXamarin.Helpers;
using System;

namespace BatteryStatusXamarin.Services
{
    public enum PowerSource
    {
        Battery = 0,
        AC = 1,
        USB = 2,
        Wireless = 3,
        Unknown = 4
    }

    public enum BatteryHealth
    {
        Cold = 7,
        Dead = 4,
        Good = 2,
        Overheat = 3,
        OverVoltage = 5,
        Unknown = 1,
        UnspecifiedFailure = 6
    }

    public enum ChargingState
    {
        Discharging = 0,
        Charging = 1,
        Full = 2,
        NotCharging = 3,
        Unknown = 4
    }

    public interface IBattery
    {
        int Level { get; set; }
        bool Charging { get; set; }
        ChargingState ChargingState { get; set; }
        PowerSource PowerSource { get; set; }

        string Technology { get; set; }
        BatteryHealth Health { get; set; }

        int GetBatteryPercentFromHack();

        event EventHandler<EventArgs<int>> OnLevelChange;

        event EventHandler<EventArgs<Tuple<PowerSource, ChargingState>>> OnChargerStatusChanged;
    }
}
