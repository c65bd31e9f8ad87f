/*
 * Reads integer and boolean settings by name. Once the general settings view model exists, a fixed
 * set of names is answered from its properties, and any other name gives 0 or false, ignoring
 * defaultValue. Before that, each name is read once from the database and kept in a static
 * dictionary.
 */
using System.Collections.Generic;
using Shared.Helpers;

namespace BatteryStatusXamarin.Helpers
{
    public static class SettingsHelper
    {
        private static Dictionary<string, int> _settingsInt = new Dictionary<string, int>();
        private static Dictionary<string, bool> _settingsBool = new Dictionary<string, bool>();

        public static int GetSetting(string name, int defaultValue)
        {
            if (App.Locator.SettingsGeneralVMCreated)
            {
                switch (name)
                {
                    case "BatteryLevelThresholdHigh":
                        return App.Locator.SettingsGeneral.BatteryLevelThresholdHigh;
                    case "BatteryLevelThresholdMedium":
                        return App.Locator.SettingsGeneral.BatteryLevelThresholdMedium;
                    case "TemperatureScaleSelectedIndex":
                        return App.Locator.SettingsGeneral.TemperatureScaleSelectedIndex;
                    case "TimeLeftDataSourceSelectedIndex":
                        return App.Locator.SettingsGeneral.TimeLeftDataSourceSelectedIndex;
                    case "TimeLeftFormatSelectedIndex":
                        return App.Locator.SettingsGeneral.TimeLeftFormatSelectedIndex;
                    case "ReferenceLevelMin":
                        return App.Locator.SettingsGeneral.ReferenceLevelMin;
                    case "ReferenceLevelMax":
                        return App.Locator.SettingsGeneral.ReferenceLevelMax;
                    default:
                        return 0;
                }
            }

            // The cached value is never refreshed. defaultValue matters only on this first read,
            // and later calls on this path return what was stored then, even if the database
            // changes.
            if (!_settingsInt.ContainsKey(name))
            {
                _settingsInt[name] = DbHelper.GetSetting(name, defaultValue);

            }

            return _settingsInt[name];
        }

        public static bool GetSetting(string name, bool defaultValue)
        {
            if (App.Locator.SettingsGeneralVMCreated)
            {
                switch (name)
                {
                    case "FlashlightOffOnExit":
                        return App.Locator.SettingsGeneral.FlashlightOffOnExit;
                    case "FlashlightOffOnLock":
                        return App.Locator.SettingsGeneral.FlashlightOffOnLock;
                    case "ShowChargingMarkers":
                        return App.Locator.SettingsGeneral.ShowChargingMarkers;
                    default:
                        return false;
                }
            }

            if (!_settingsBool.ContainsKey(name))
            {
                _settingsBool[name] = DbHelper.GetSetting(name, defaultValue);
            }

            return _settingsBool[name];
        }
    }
}
