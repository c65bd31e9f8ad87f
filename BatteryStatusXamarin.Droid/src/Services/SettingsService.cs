/*
 * Reads, toggles and sets Android device settings such as Wi-Fi, Bluetooth, sync, ringer mode,
 * auto-rotate, brightness and screen timeout, and is registered as the Xamarin.Forms dependency
 * for ISettingsService. Most public operations have one overload that takes a Context and one that
 * forwards Android.App.Application.Context, so shared code can call them without a Context. State
 * is reported as integers: CheckSettingsState builds a dictionary of most settings and
 * CheckSettingState reads one. InvokeSettingChanged pushes fresh values to subscribers of a static
 * event, refreshes the shortcuts widget and, for radio and location settings, appends a battery
 * log entry. The SetSetting overloads either toggle a setting or apply explicit values,
 * SetSettingsFromMode applies a whole CustomMode through them, and ScheduleSettingMode and
 * CancelSettingMode manage weekly alarms that deliver a mode id to ScheduledModeReceiver.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using BatteryStatusXamarin.Droid.Receivers;
using Android.Net.Wifi;
using Android.Bluetooth;
using Android.Media;
using Android.Provider;
using Android.OS;
using Android.Views.InputMethods;
using Android.Locations;
using Android.Nfc;
using Android.Appwidget;
using SettingShortcut = Shared.Model.SettingShortcut;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Droid.Helpers;
using PowerSource = BatteryStatusXamarin.Services.PowerSource;
using Shared.Helpers;
using Shared.Model;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.SettingsService))]

namespace BatteryStatusXamarin.Droid.Services
{
    /// <summary>
    /// Android implementation of SettingsService.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
		/// Occurs when a setting is changed via app or system.
		/// </summary>
        private static event EventHandler<EventArgs<Tuple<SettingShortcut, int>>> onSettingChanged;
        /// <summary>
        /// The subscriber list lives in a static field, so every SettingsService instance adds to
        /// and raises the same event, whether it was resolved through DependencyService or created
        /// directly.
        /// </summary>
        public event EventHandler<EventArgs<Tuple<SettingShortcut, int>>> OnSettingChanged
        {
            add { onSettingChanged += value; }
            remove { onSettingChanged -= value; }
        }

        /// <summary>
        /// Occurs when a combined setting activated by this app.
        /// </summary>
        private static event EventHandler<CustomMode> onSystemSettingChanged;
        /// <summary>
        /// Like OnSettingChanged, this forwards to a static backing event, so a handler added on
        /// one instance also receives modes raised through SystemSettingActivated on any other
        /// instance.
        /// </summary>
        public event EventHandler<CustomMode> OnSystemSettingChanged
        {
            add { onSystemSettingChanged += value; }
            remove { onSystemSettingChanged -= value; }
        }

        /// <summary>
        /// Invokes SettingChanged event.
        /// </summary>
        /// <param name="id">Changed settigns id.</param>
        /// <param name="context">Context.</param>
        public void InvokeSettingChanged(SettingShortcut id, Context context)
        {
            // The state reads and the widget refresh run only when someone is subscribed; the
            // battery log step below runs either way. Nfc and Sync are re-sent after the requested
            // id on every call, so listeners get those two values refreshed even when a different
            // setting changed.
            if (onSettingChanged != null)
            {
                // CheckSettingState returns null for ids its switch does not handle, and that null
                // becomes the event payload. It can also throw for settings it reads without a
                // try, such as AirplaneMode, and that exception propagates out of this method.
                var state = CheckSettingState(id, context);
                onSettingChanged(this, new EventArgs<Tuple<SettingShortcut, int>>(state));

                state = CheckSettingState(SettingShortcut.Nfc, context);
                onSettingChanged(this, new EventArgs<Tuple<SettingShortcut, int>>(state));

                state = CheckSettingState(SettingShortcut.Sync, context);
                onSettingChanged(this, new EventArgs<Tuple<SettingShortcut, int>>(state));

                // Runs after the event calls. It only tells the widget grids that their collection
                // data has changed, so they reload it.
                UpdateSettingsWidget(context);
            }

            // Only changes to Wi-Fi, mobile data, Bluetooth and location add a battery log entry,
            // built from the current battery broadcast.
            if (id == SettingShortcut.Wifi
            || id == SettingShortcut.DataConnection
            || id == SettingShortcut.Bluetooth
            || id == SettingShortcut.LocationServices)
            {
                IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
                // Registering a null receiver for ActionBatteryChanged registers nothing and
                // returns the last sticky battery broadcast, which is enough for a one-off
                // reading. The result is null when no such broadcast exists yet, and then no entry
                // is logged.
                Intent batteryStatus = context.RegisterReceiver(null, ifilter);

                if (batteryStatus != null)
                {
                    int level = BatteryInfo.GetMonitorLevel(batteryStatus);
                    PowerSource pw = BatteryInfo.GetPowerSource(batteryStatus);
                    ChargingState chargingState = BatteryInfo.GetChargingStateInternal(batteryStatus);
                    double voltage = BatteryInfo.GetVoltage(batteryStatus);
                    double temperature = BatteryInfo.GetTemperature(batteryStatus);
                    int health = BatteryInfo.GetHealth(batteryStatus);

                    // The entry is first stored through the Android log helper. Only a non-null
                    // result is appended to the shared whole log, so a null return skips that
                    // second step.
                    LogItem newItem = LogHelperDroid.AddEntry(context, level, (int)pw, (int)chargingState, voltage, temperature, health, true);

                    if (newItem != null)
                    {
                        LogHelper.AddEntryToWholeLog(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the settings widget.
        /// </summary>
        /// <param name="context">Context.</param>
        public void UpdateSettingsWidget(Context context)
        {
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
            // Widget ids are looked up by the provider class name given as a string literal, so
            // renaming that class means changing this string too. When no shortcut widgets are
            // placed, the array is empty.
            var widgetIDs = appWidgetManager.GetAppWidgetIds(new ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetShortcuts"));

            // Both grid view ids are notified, so the collection data reloads whichever of the two
            // layouts a widget instance uses.
            appWidgetManager.NotifyAppWidgetViewDataChanged(widgetIDs, Resource.Id.widgetshortcuts_gridView_one_column);
            appWidgetManager.NotifyAppWidgetViewDataChanged(widgetIDs, Resource.Id.widgetshortcuts_gridView);
        }

        /// <summary>
        /// Checks the settings state.
        /// </summary>
        /// <returns>Dictionary where Key is SettingShortcut and Value is state, Value can be different for diffrent settings: Wi-Fi, Data(mobile data) - 1 if on, 0 if off, Sound - 0 if silent, 1 if vibrate, 2 if normal, Location - 1 if GPS or Network location setting, 2 if GPS only.</returns>
        public Dictionary<SettingShortcut, int> CheckSettingsState(Context context)
        {
            // Every setting is read in its own try block, so one missing or unreadable value falls
            // back to a default instead of aborting the rest. Each key is added exactly once,
            // which keeps Dictionary.Add from throwing on a duplicate key. Flashlight, which
            // CheckSettingState does report, is not included in this dictionary.
            Dictionary<SettingShortcut, int> values = new Dictionary<SettingShortcut, int>();
            int state = 0;

            try
            {
                // Before API 17 (Jelly Bean MR1) these radio flags are read from Settings.System,
                // and from API 17 on from Settings.Global. Airplane mode and Bluetooth below use
                // the same split.
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                {
                    state = Settings.System.GetInt(context.ContentResolver, "wifi_on");
                }
                else
                {
                    state = Settings.Global.GetInt(context.ContentResolver, "wifi_on");
                }

                values.Add(SettingShortcut.Wifi, state);
            }
            catch
            {
                // When the raw setting cannot be read, WifiManager.IsWifiEnabled supplies a 1 or 0
                // instead; a missing WifiManager counts as off.
                WifiManager wifi = context.GetSystemService(Context.WifiService) as WifiManager;
                values.Add(SettingShortcut.Wifi, wifi != null && wifi.IsWifiEnabled ? 1 : 0);
            }

            try
            {
                // IsMobileDataOn catches its own lookup failures and returns 0 when no settings
                // table holds the value.
                state = IsMobileDataOn(context);
                values.Add(SettingShortcut.DataConnection, state);
            }
            catch
            {
                values.Add(SettingShortcut.DataConnection, 0);
            }

            try
            {
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                {
                    state = Settings.System.GetInt(context.ContentResolver, "airplane_mode_on");
                }
                else
                {
                    state = Settings.Global.GetInt(context.ContentResolver, "airplane_mode_on");
                }

                // The raw airplane_mode_on value is stored as read; an unreadable value is
                // recorded as 0.
                values.Add(SettingShortcut.AirplaneMode, state);
            }
            catch
            {
                values.Add(SettingShortcut.AirplaneMode, 0);
            }


            try
            {
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                {
                    state = Settings.System.GetInt(context.ContentResolver, "bluetooth_on");
                }
                else
                {
                    state = Settings.Global.GetInt(context.ContentResolver, "bluetooth_on");
                }

                values.Add(SettingShortcut.Bluetooth, state);
            }
            catch
            {
                values.Add(SettingShortcut.Bluetooth, 0);
            }

            try
            {
                // Location is reported differently by API level. From KitKat on, the value is the
                // raw Settings.Secure location mode, where 0 means off and any nonzero mode means
                // on. Before KitKat it is 1 when either the GPS or the network provider is
                // enabled, and 0 otherwise.
                state = 0;
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    state = Settings.Secure.GetInt(context.ContentResolver, Settings.Secure.LocationMode);
                }
                else
                {
                    // If the location service is unavailable, the cast yields null,
                    // IsProviderEnabled throws, and the catch records 0.
                    LocationManager locationManager = context.GetSystemService(Context.LocationService) as LocationManager;
                    bool gpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                    bool networkEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

                    state = networkEnabled || gpsEnabled ? 1 : 0;
                }

                values.Add(SettingShortcut.LocationServices, state);
            }
            catch (Exception)
            {
                values.Add(SettingShortcut.LocationServices, 0);
            }


            // The ringer mode maps to 2 for normal, 1 for vibrate and 0 for silent; a missing
            // AudioManager also yields 0.
            AudioManager audioManager = context.GetSystemService(Context.AudioService) as AudioManager;
            state = 0;
            if (audioManager != null)
            {
                if (audioManager.RingerMode == RingerMode.Normal)
                {
                    state = 2;
                }
                else if (audioManager.RingerMode == RingerMode.Vibrate)
                {
                    state = 1;
                }
            }

            values.Add(SettingShortcut.Sound, state);

            try
            {
                // NFC is 1 only when an adapter exists and is enabled. Devices without NFC
                // hardware have no default adapter and report 0.
                NfcManager manager = context.GetSystemService(Context.NfcService) as NfcManager;

                if (manager != null)
                {
                    NfcAdapter adapter = manager.DefaultAdapter;
                    state = adapter != null && adapter.IsEnabled ? 1 : 0;

                    values.Add(SettingShortcut.Nfc, state);
                }
                else
                {
                    values.Add(SettingShortcut.Nfc, 0);
                }
            }
            catch
            {
                values.Add(SettingShortcut.Nfc, 0);
            }


            // Master auto-sync is a static ContentResolver property, so it needs no Context and no
            // try block here.
            values.Add(SettingShortcut.Sync, ContentResolver.MasterSyncAutomatically ? 1 : 0);

            try
            {
                // AccelerometerRotation already holds 1 for auto-rotate on and 0 for off, so the
                // raw value is stored.
                state = Settings.System.GetInt(context.ContentResolver, Settings.System.AccelerometerRotation);

                values.Add(SettingShortcut.AutoRotate, state);
            }
            catch
            {
                values.Add(SettingShortcut.AutoRotate, 0);
            }

            try
            {
                // In this dictionary, Brightness is -1 when automatic mode (ScreenBrightnessMode
                // 1) is on, and otherwise the raw manual level, for example 128. CheckSettingState
                // instead passes the same two values through CustomMode.GetBrightnessSingleValue.
                int autoState = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightnessMode);
                int brightness = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightness);

                values.Add(SettingShortcut.Brightness, autoState == 1 ? -1 : brightness);
            }
            catch
            {
                values.Add(SettingShortcut.Brightness, 0);
            }

            try
            {
                // The timeout in milliseconds is rounded up to the smallest preset (listed in
                // seconds, times 1000) that is at least as large. For example, 45000 becomes 60000
                // and 60000 stays 60000. A timeout above 1800000 matches no preset, so min keeps
                // its initial 15000.
                int timeout = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenOffTimeout);

                int[] array = new[] { 15, 30, 60, 120, 300, 600, 1800 };
                int min = array[0] * 1000;

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] * 1000 >= timeout)
                    {
                        min = array[i] * 1000;
                        break;
                    }
                }

                values.Add(SettingShortcut.SleepTimeout, min);
            }
            catch
            {
                // An unreadable timeout is reported as the smallest preset, 15 seconds.
                values.Add(SettingShortcut.SleepTimeout, 15 * 1000);
            }

            try
            {
                // Power save mode is queried only from API 22 (Lollipop MR1) onward; older
                // versions always report 0.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
                {
                    PowerManager manager = context.GetSystemService(Context.PowerService) as PowerManager;

                    values.Add(SettingShortcut.BatterySaver, manager != null && manager.IsPowerSaveMode ? 1 : 0);

                }
                else
                {
                    values.Add(SettingShortcut.BatterySaver, 0);
                }
            }
            catch
            {
                values.Add(SettingShortcut.BatterySaver, 0);
            }

            return values;
        }

        /// <summary>
        /// Checks the settings state.
        /// </summary>
        /// <returns>Dictionary where Key is SettingShortcut and Value is state, Value can be different for diffrent settings: Wi-Fi, Data(mobile data) - 1 if on, 0 if off, Sound - 0 if silent, 1 if vibrate, 2 if normal, Location - 1 if GPS or Network location setting, 2 if GPS only.</returns>
        public Dictionary<SettingShortcut, int> CheckSettingsState()
        {
            // Uses the application context, which is enough here because only system services and
            // the content resolver are read.
            return CheckSettingsState(Android.App.Application.Context);
        }

        /// <summary>
		/// Checks if specific setting is on or off.
		/// </summary>
		/// <param name="id">Setting.</param>
        /// <param name="context">Context.</param>
		/// <returns>1 if Wi-Fi, Data are on, Auto rotate, On sound, 0 is they are off.</returns>
		public Tuple<SettingShortcut, int> CheckSettingState(SettingShortcut id, Context context)
        {
            // The -1 is never returned: every handled case assigns or returns its own value, and
            // unhandled ids return null instead of a tuple. Unlike CheckSettingsState, only Wi-Fi,
            // Bluetooth, LocationServices and BatterySaver guard their reads. For AirplaneMode,
            // AutoRotate, SleepTimeout and Brightness, a missing setting makes GetInt throw to the
            // caller.
            int state = -1;
            switch (id)
            {
                case SettingShortcut.Wifi:
                    try
                    {
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                        {
                            // Same API 17 split as in CheckSettingsState; when the raw flag cannot
                            // be read, the catch falls back to WifiManager.
                            state = Settings.System.GetInt(context.ContentResolver, "wifi_on");
                        }
                        else
                        {
                            state = Settings.Global.GetInt(context.ContentResolver, "wifi_on");
                        }

                        return new Tuple<SettingShortcut, int>(id, state);
                    }
                    catch
                    {
                        WifiManager wifi = context.GetSystemService(Context.WifiService) as WifiManager;
                        return new Tuple<SettingShortcut, int>(id, wifi != null && wifi.IsWifiEnabled ? 1 : 0);
                    }

                case SettingShortcut.DataConnection:
                    // IsMobileDataOn does not throw, so this case needs no try and yields 1 or 0.
                    state = IsMobileDataOn(context);
                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.AirplaneMode:
                    if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                    {
                        state = Settings.System.GetInt(context.ContentResolver, "airplane_mode_on");
                    }
                    else
                    {
                        state = Settings.Global.GetInt(context.ContentResolver, "airplane_mode_on");
                    }

                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.Bluetooth:
                    state = 0;
                    try
                    {
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                        {
                            state = Settings.System.GetInt(context.ContentResolver, "bluetooth_on");
                        }
                        else
                        {
                            state = Settings.Global.GetInt(context.ContentResolver, "bluetooth_on");
                        }
                    }
                    catch
                    {
                    }
                    // A failed read leaves the preset 0, so a lookup error reports Bluetooth as
                    // off.
                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.LocationServices:
                    state = 0;
                    try
                    {
                        // From KitKat the raw location mode is returned, so values above 1 are
                        // possible; before KitKat the result is 1 or 0. Any exception, including a
                        // missing LocationManager, leaves 0.
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                        {
                            state = Settings.Secure.GetInt(context.ContentResolver, Settings.Secure.LocationMode);
                        }
                        else
                        {
                            LocationManager locationManager = context.GetSystemService(Context.LocationService) as LocationManager;
                            bool gpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                            bool networkEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

                            state = networkEnabled || gpsEnabled ? 1 : 0;
                        }
                    }
                    catch
                    {
                    }

                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.Sound:
                    // Uses the same mapping as CheckSettingsState: 2 for normal, 1 for vibrate,
                    // and 0 for silent or when there is no AudioManager.
                    AudioManager audioManager = context.GetSystemService(Context.AudioService) as AudioManager;
                    state = 0;
                    if (audioManager != null)
                    {
                        if (audioManager.RingerMode == RingerMode.Normal)
                        {
                            state = 2;
                        }
                        else if (audioManager.RingerMode == RingerMode.Vibrate)
                        {
                            state = 1;
                        }
                    }

                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.Nfc:
                    NfcManager manager = context.GetSystemService(Context.NfcService) as NfcManager;

                    if (manager != null)
                    {
                        NfcAdapter adapter = manager.DefaultAdapter;
                        state = adapter != null && adapter.IsEnabled ? 1 : 0;

                        return new Tuple<SettingShortcut, int>(id, state);
                    }

                    // Without an NfcManager, NFC is reported as off.
                    return new Tuple<SettingShortcut, int>(id, 0);

                case SettingShortcut.Sync:
                    return new Tuple<SettingShortcut, int>(id, ContentResolver.MasterSyncAutomatically ? 1 : 0);

                case SettingShortcut.AutoRotate:
                    state = Settings.System.GetInt(context.ContentResolver, Settings.System.AccelerometerRotation);

                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.SleepTimeout:
                    // Rounded up to a preset exactly as in CheckSettingsState: 100000 ms becomes
                    // 120000, and anything above 1800000 falls back to 15000.
                    int timeout = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenOffTimeout);

                    int[] array = new[] { 15, 30, 60, 120, 300, 600, 1800 };
                    int min = array[0] * 1000;

                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array[i] * 1000 >= timeout)
                        {
                            min = array[i] * 1000;
                            break;
                        }
                    }

                    return new Tuple<SettingShortcut, int>(id, min);

                case SettingShortcut.Brightness:
                    int autoState = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightnessMode);
                    int brightness = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightness);

                    // A ScreenBrightnessMode of 1 is passed as the automatic flag. The manual
                    // level and that flag are combined into one integer by
                    // CustomMode.GetBrightnessSingleValue, the same helper SetSettingsFromMode
                    // uses before SetSetting decodes the value again.
                    return new Tuple<SettingShortcut, int>(id, CustomMode.GetBrightnessSingleValue(brightness, autoState == 1));

                case SettingShortcut.BatterySaver:
                    try
                    {
                        state = 0;
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
                        {
                            PowerManager powerManager = context.GetSystemService(Context.PowerService) as PowerManager;
                            state = powerManager != null && powerManager.IsPowerSaveMode ? 1 : 0;
                        }
                    }
                    catch
                    {
                    }
                    return new Tuple<SettingShortcut, int>(id, state);

                case SettingShortcut.Flashlight:
                    // The flashlight state comes from FlashlightHelper's IsFlashlightOn flag, not
                    // from a system setting.
                    state = FlashlightHelper.IsFlashlightOn ? 1 : 0;
                    return new Tuple<SettingShortcut, int>(id, state);

                default:
                    return null;
            }
        }

        /// <summary>
		/// Checks if specific setting is on or off.
		/// </summary>
		/// <param name="id">Setting.</param>
		/// <returns>1 if Wi-Fi, Data are on, Auto rotate, On sound, 0 is they are off.</returns>
		public Tuple<SettingShortcut, int> CheckSettingState(SettingShortcut id)
        {
            return CheckSettingState(id, Android.App.Application.Context);
        }

        /// <summary>
		/// Sets specific setting on or off.
		/// </summary>
		/// <param name="id">Setting.</param>
        /// <param name="context">Context.</param>
		/// <returns>1 if shortcut is toggle setting and it is on, 0 if shortcut is link to setting or it is toggle setting and it is off, -100 error.</returns>
        public int SetSetting(SettingShortcut id, Context context)
        {
            // Most toggles return 0, while Sync and Flashlight return their new state as 1 or 0.
            // Any exception reaches the final -100. So does any case that breaks out of the switch
            // (no WifiManager, airplane mode on API 17 and later, no Bluetooth adapter) and any id
            // without a case.
            try
            {
                switch (id)
                {
                    case SettingShortcut.Wifi:
                        WifiManager wifi = context.GetSystemService(Context.WifiService) as WifiManager;

                        if (wifi != null)
                        {
                            // Toggles Wi-Fi by writing the opposite of the current flag; the
                            // returned 0 does not report the new state.
                            wifi.SetWifiEnabled(!wifi.IsWifiEnabled);
                            return 0;
                        }
                        break;

                    case SettingShortcut.AirplaneMode:
                        // Airplane mode is written only before API 17. From API 17 the case breaks
                        // without writing, so the method returns -100.
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                        {
                            int state = Settings.System.GetInt(context.ContentResolver, "airplane_mode_on");
                            Settings.System.PutInt(context.ContentResolver, "airplane_mode_on", state == 1 ? 0 : 1);

                            return 0;
                        }
                        break;

                    case SettingShortcut.Bluetooth:
                        // Uses the static default adapter, which is null on devices without
                        // Bluetooth; that case also ends in -100.
                        BluetoothAdapter bluetooth = BluetoothAdapter.DefaultAdapter;

                        if (bluetooth != null)
                        {
                            if (bluetooth.IsEnabled)
                            {
                                bluetooth.Disable();
                            }
                            else
                            {
                                bluetooth.Enable();
                            }

                            return 0;
                        }

                        break;

                    case SettingShortcut.Sound:
                        // Cycles the ringer from Normal to Vibrate to Silent and back to Normal. A
                        // missing AudioManager makes the property access throw, which ends in
                        // -100.
                        AudioManager audioManager = context.GetSystemService(Context.AudioService) as AudioManager;

                        if (audioManager.RingerMode == RingerMode.Normal)
                        {
                            audioManager.RingerMode = RingerMode.Vibrate;
                        }
                        else if (audioManager.RingerMode == RingerMode.Vibrate)
                        {
                            audioManager.RingerMode = RingerMode.Silent;
                        }
                        else
                        {
                            audioManager.RingerMode = RingerMode.Normal;
                        }

                        return 0;

                    case SettingShortcut.Sync:
                        // The property is read back after being set, so the result is whatever the
                        // system now reports as the sync state.
                        ContentResolver.MasterSyncAutomatically = !ContentResolver.MasterSyncAutomatically;

                        return ContentResolver.MasterSyncAutomatically ? 1 : 0;

                    case SettingShortcut.InputMethod:
                        // Shows the system keyboard picker instead of toggling anything, and
                        // returns 0 like a link-style shortcut.
                        InputMethodManager inputMethod = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                        inputMethod.ShowInputMethodPicker();

                        return 0;

                    case SettingShortcut.AutoRotate:
                        // Writes the opposite of the stored flag: 1 becomes 0, and any other value
                        // becomes 1.
                        int autorotateState = Settings.System.GetInt(context.ContentResolver, Settings.System.AccelerometerRotation);
                        Settings.System.PutInt(context.ContentResolver, Settings.System.AccelerometerRotation, autorotateState == 1 ? 0 : 1);

                        return 0;

                    case SettingShortcut.SleepTimeout:
                        // Advances to the first preset strictly greater than the current timeout,
                        // unlike the at-least rounding used when reading. For example, 30000 and
                        // 45000 both become 60000, while 1800000 or more finds no larger preset
                        // and wraps to 15000.
                        int timeout = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenOffTimeout);

                        int[] array = new[] { 15, 30, 60, 120, 300, 600, 1800 };
                        int min = array[0] * 1000;

                        for (int i = 0; i < array.Length; i++)
                        {
                            if (array[i] * 1000 > timeout)
                            {
                                min = array[i] * 1000;
                                break;
                            }
                        }

                        Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenOffTimeout, min);

                        return 0;

                    case SettingShortcut.Brightness:
                        // Cycles brightness in steps. Automatic mode switches to manual at level
                        // 0. A manual level of 255 switches to automatic. Any other level rises to
                        // the next multiple of 64 above it, capped at 255.
                        int autoState = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightnessMode);

                        if (autoState == 1)
                        {
                            Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightnessMode, 0);
                            Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightness, 0);
                        }
                        else
                        {
                            int brightness = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightness);

                            if (brightness == 255)
                            {
                                // Only the mode flag changes here, so the stored manual level
                                // stays 255 while automatic mode is on.
                                Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightnessMode, 1);
                            }
                            else
                            {
                                // Adds 64 until the value exceeds the current level: 0 becomes 64,
                                // 100 becomes 128, and 192 becomes 256. The cap turns 256 into
                                // 255, so the next press switches to automatic.
                                int newBrightness = 0;

                                while (newBrightness <= brightness)
                                {
                                    newBrightness += 64;
                                }

                                Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightness, newBrightness > 255 ? 255 : newBrightness);
                            }
                        }

                        return 0;

                    case SettingShortcut.Flashlight:
                        // Returns the helper's flag after switching, so the caller learns the
                        // resulting state.
                        if (FlashlightHelper.IsFlashlightOn)
                        {
                            FlashlightHelper.FlashlightOff();
                        }
                        else
                        {
                            FlashlightHelper.FlashlightOn();
                        }

                        return FlashlightHelper.IsFlashlightOn ? 1 : 0;
                }
            }
            catch (Exception)
            {
            }

            return -100;
        }

        /// <summary>
		/// Sets specific setting on or off.
		/// </summary>
		/// <param name="id">Setting.</param>
		/// <returns>1 if setting is on,0 if setting is off or link to setting page, -100 error.</returns>
		public int SetSetting(SettingShortcut id)
        {
            // Forwards with the application context, so the intent-free toggles behave the same as
            // in the Context overload.
            return SetSetting(id, Android.App.Application.Context);
        }

        /// <summary>
        /// Opens the setting screen.
        /// </summary>
        /// <param name="id">Setting.</param>
        /// <param name="context">Context.</param>
        public void OpenSetting(SettingShortcut id, Context context)
        {
            // Ids without a case leave the action as an empty string. Tethering is the only such
            // id given an explicit target, the settings app's TetherSettings class, through
            // SetClassName below.
            string action = "";

            switch (id)
            {
                case SettingShortcut.BatteryUsage:
                    action = Intent.ActionPowerUsageSummary;
                    break;

                case SettingShortcut.Nfc:
                    action = Android.Provider.Settings.ActionNfcSettings;
                    break;

                case SettingShortcut.AirplaneMode:
                    action = Android.Provider.Settings.ActionAirplaneModeSettings;
                    break;

                case SettingShortcut.LocationServices:
                    action = Android.Provider.Settings.ActionLocationSourceSettings;
                    break;

                case SettingShortcut.InternalStorage:
                    action = Android.Provider.Settings.ActionInternalStorageSettings;
                    break;

                case SettingShortcut.ManageApplications:
                    action = Android.Provider.Settings.ActionManageApplicationsSettings;
                    break;

                case SettingShortcut.DataConnection:
                    action = Android.Provider.Settings.ActionDataRoamingSettings;
                    break;

                case SettingShortcut.Accessibility:
                    action = Android.Provider.Settings.ActionAccessibilitySettings;
                    break;

                case SettingShortcut.Dream:
                    action = Android.Provider.Settings.ActionDreamSettings;
                    break;

                case SettingShortcut.InputMethod:
                    action = Android.Provider.Settings.ActionInputMethodSettings;
                    break;

                case SettingShortcut.Wifi:
                    action = Android.Provider.Settings.ActionWifiSettings;
                    break;

                case SettingShortcut.Bluetooth:
                    action = Android.Provider.Settings.ActionBluetoothSettings;
                    break;

                case SettingShortcut.Sound:
                    action = Android.Provider.Settings.ActionSoundSettings;
                    break;

                case SettingShortcut.Sync:
                    action = Android.Provider.Settings.ActionSyncSettings;
                    break;

                case SettingShortcut.BatterySaver:
                    action = Android.Provider.Settings.ActionBatterySaverSettings;
                    break;

                case SettingShortcut.SleepTimeout:
                    action = Android.Provider.Settings.ActionDisplaySettings;
                    break;
            }

            Intent intent = new Intent(action);

            if (id == SettingShortcut.Tethering)
            {
#pragma warning disable CS0618
                intent.SetClassName("com.android.settings", "com.android.settings.TetherSettings");
#pragma warning restore CS0618
            }

            // NewTask is required because the context may be the application context, and starting
            // an activity from a non-activity context without this flag throws.
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        /// <summary>
		/// Opens the setting screen.
		/// </summary>
		/// <param name="id">Setting.</param>
		public void OpenSetting(SettingShortcut id)
        {
            OpenSetting(id, Android.App.Application.Context);
        }

        /// <summary>
		/// Opens the TTS setting screen.
		/// </summary>
		public void OpenTextToSpeechSetting()
        {
            Intent intent = new Intent();
            // The TTS settings action is first checked with ResolveActivity. If no activity
            // handles it, a fresh intent for the general settings screen is used instead.
            intent.SetAction("com.android.settings.TTS_SETTINGS");


            if (Android.App.Application.Context.PackageManager.ResolveActivity(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly) == null)
            {
                intent = new Intent();
#pragma warning disable 618
                intent.SetAction(Android.Provider.Settings.ActionSettings);
#pragma warning restore 618
            }

            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        /// <summary>
		/// Determines whether this instance can write settings.
		/// </summary>
		/// <returns><c>true</c> if this instance can write settings; otherwise, <c>false</c>.</returns>
		public bool CanWriteSettings()
        {
            return CanWriteSettings(Android.App.Application.Context);
        }

        /// <summary>
        /// Determines whether this instance can write settings.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <returns><c>true</c> if this instance can write settings; otherwise, <c>false</c>.</returns>
        public bool CanWriteSettings(Context context)
        {
            // Before Android 6.0 (API 23), write-settings access is granted at install time, so
            // Settings.System.CanWrite is consulted only on API 23 and later.
            return Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M || Android.Provider.Settings.System.CanWrite(context);
        }

        /// <summary>
		/// Automatically starts settings permission screen.
		/// </summary>
		public void StartSettingsPermissionActivity()
        {
            StartSettingsPermissionActivity(Android.App.Application.Context);
        }

        /// <summary>
        /// Automatically starts settings permission screen.
        /// </summary>
        /// <param name="context">Context.</param>
        public void StartSettingsPermissionActivity(Context context)
        {
            // Opens the system screen for managing write-settings access as a new task, which is
            // needed when the context is not an activity.
            Intent intent = new Intent("android.settings.action.MANAGE_WRITE_SETTINGS");
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        /// <summary>
		/// Faster callback for mobile data state.
		/// </summary>
		/// <returns>1 if mobile data is on, 0 is it is off</returns>
        public static int IsMobileDataOn(Context context)
        {
            // Before API 17, mobile_data is looked up only in Settings.Secure. From API 17 it
            // tries Global, then Secure, then System, keeping the first value found. When none of
            // them holds it, every exception is swallowed and the result stays 0.
            int state = 0;

            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
            {
                try
                {
                    state = Settings.Secure.GetInt(context.ContentResolver, "mobile_data");
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    state = Settings.Global.GetInt(context.ContentResolver, "mobile_data");
                }
                catch
                {
                    try
                    {
                        state = Settings.Secure.GetInt(context.ContentResolver, "mobile_data");
                    }
                    catch
                    {
                        try
                        {
                            state = Settings.System.GetInt(context.ContentResolver, "mobile_data");
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return state;
        }

        /// <summary>
		/// Set setting off or on.
		/// </summary>
		/// <param name="id">Setting Id.</param>
		/// <param name="value"><c>true</c> - set on, otherwise off.</param>
        /// <param name="context">Context.</param>
		public void SetSetting(SettingShortcut id, bool value, Context context)
        {
            // Unlike the toggle overload, this writes only when the current state differs from the
            // requested one, and it handles only Wi-Fi, Bluetooth, Sync and AutoRotate. Other ids
            // and any exception are ignored, and nothing is returned.
            try
            {
                switch (id)
                {
                    case SettingShortcut.Wifi:
                        WifiManager wifi = context.GetSystemService(Context.WifiService) as WifiManager;

                        if (wifi != null && wifi.IsWifiEnabled != value)
                        {
                            wifi.SetWifiEnabled(value);
                        }
                        break;

                    case SettingShortcut.Bluetooth:
                        BluetoothAdapter bluetooth = BluetoothAdapter.DefaultAdapter;

                        if (bluetooth != null && bluetooth.IsEnabled != value)
                        {
                            // Since the current and requested states differ here, disabling when
                            // enabled and enabling otherwise is the same as applying value.
                            if (bluetooth.IsEnabled)
                            {
                                bluetooth.Disable();
                            }
                            else
                            {
                                bluetooth.Enable();
                            }
                        }
                        break;

                    case SettingShortcut.Sync:
                        if (ContentResolver.MasterSyncAutomatically != value)
                        {
                            ContentResolver.MasterSyncAutomatically = value;
                        }

                        break;

                    case SettingShortcut.AutoRotate:
                        int autorotateState = Settings.System.GetInt(context.ContentResolver, Settings.System.AccelerometerRotation);
                        // AutoRotate is stored as 1 or 0, so the bool maps directly to the
                        // setting's value.
                        int val = value ? 1 : 0;

                        if (autorotateState != val)
                        {
                            Settings.System.PutInt(context.ContentResolver, Settings.System.AccelerometerRotation, val);
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
		/// Set setting off or on.
		/// </summary>
		/// <param name="id">Setting Id.</param>
		/// <param name="value"><c>true</c> - set on, otherwise off.</param>
		public void SetSetting(SettingShortcut id, bool value)
        {
            SetSetting(id, value, Android.App.Application.Context);
        }

        /// <summary>
		/// Set setting off or on.
		/// </summary>
		/// <param name="id">Setting Id.</param>
		/// <param name="value">0 - silent, 1 - vibrate, 2 - normal.</param>
        /// <param name="context">Context</param>
        public void SetSetting(SettingShortcut id, int value, Context context)
        {
            // Handles Sound, SleepTimeout and Brightness; other ids and any exception are silently
            // ignored.
            try
            {
                switch (id)
                {
                    case SettingShortcut.Sound:
                        AudioManager audioManager = context.GetSystemService(Context.AudioService) as AudioManager;
                        // The cast relies on Android's ringer mode values, where 0 is silent, 1 is
                        // vibrate and 2 is normal. A missing AudioManager throws, and the
                        // exception is swallowed.
                        audioManager.RingerMode = (RingerMode)value;
                        break;
                    case SettingShortcut.SleepTimeout:
                        // The value is written as given, in milliseconds; it is not snapped to the
                        // presets used by the read and toggle code.
                        int sleepTimeout = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenOffTimeout);

                        if (sleepTimeout != value)
                        {
                            Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenOffTimeout, value);
                        }
                        break;

                    case SettingShortcut.Brightness:

                        // A negative value means automatic brightness, and the manual level is
                        // derived from the same value by CustomMode.GetBrightnessNormalValue. Mode
                        // and level are written separately, each only when it changed.
                        int brightness = CustomMode.GetBrightnessNormalValue(value);
                        int autoState = value < 0 ? 1 : 0;

                        int currentAutoState = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightnessMode);
                        int currentBrightness = Settings.System.GetInt(context.ContentResolver, Settings.System.ScreenBrightness);

                        if (currentAutoState != autoState)
                        {
                            Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightnessMode, autoState);
                        }

                        if (currentBrightness != brightness)
                        {
                            // The change check compares the uncapped level, while the write caps
                            // it at 255.
                            Settings.System.PutInt(context.ContentResolver, Settings.System.ScreenBrightness, brightness > 255 ? 255 : brightness);
                        }

                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set setting off or on.
        /// </summary>
        /// <param name="id">Setting Id.</param>
        /// <param name="value">0 - silent, 1 - vibrate, 2 - normal.</param>
        public void SetSetting(SettingShortcut id, int value)
        {
            SetSetting(id, value, Android.App.Application.Context);
        }

        /// <summary>
        /// Schedules the setting mode.
        /// </summary>
        /// <param name="startTime">Start time.</param>
        /// <param name="requestCode">Request code.</param>
        /// <param name="modeId">Mode identifier.</param>
        public void ScheduleSettingMode(DateTime startTime, int requestCode, int modeId, bool isItStart)
        {
            // Sets an alarm that repeats every seven days (IntervalDay * 7) from startTime. It
            // uses wall-clock time, wakes the device, and delivers a broadcast to
            // ScheduledModeReceiver carrying ModeId and IsItStart extras.
            AlarmManager manager = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);
            Intent myIntent = new Intent(Android.App.Application.Context, typeof(ScheduledModeReceiver));
            myIntent.PutExtra("ModeId", modeId);
            myIntent.PutExtra("IsItStart", isItStart);

            // UpdateCurrent replaces the extras of an existing PendingIntent with the same request
            // code and receiver. Setting an alarm with that matching PendingIntent replaces the
            // earlier alarm instead of adding a second one.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, requestCode, myIntent, PendingIntentFlags.UpdateCurrent);

            // The trigger time is milliseconds since the Unix epoch. startTime is converted to UTC
            // first, so a local 08:00 in a UTC+2 zone becomes 06:00 UTC for the same instant.
            manager.SetRepeating(AlarmType.RtcWakeup, (long)(startTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
                    AlarmManager.IntervalDay * 7, pendingIntent);


        }

        /// <summary>
        /// Cancels the setting mode that was scheduled previously.
        /// </summary>
        /// <param name="requestCode">Request code.</param>
        /// <param name="modeId">Mode identifier.</param>
        public void CancelSettingMode(int requestCode, int modeId, bool isItStart)
        {
            // Cancellation rebuilds an equivalent intent with the same request code. Extras do not
            // take part in PendingIntent matching, so the requestCode and receiver class decide
            // which alarm is removed.
            Intent myIntent = new Intent(Android.App.Application.Context, typeof(ScheduledModeReceiver));
            myIntent.PutExtra("ModeId", modeId);
            myIntent.PutExtra("IsItStart", isItStart);

            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, requestCode, myIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager manager = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);
            manager.Cancel(pendingIntent);
        }

        /// <summary>
		/// Sets settings from mode.
		/// </summary>
		/// <param name="mode">Mode.</param>
 		public void SetSettingsFromMode(CustomMode mode)
        {
            // Applies the mode through the application-context overloads. Each overload called
            // here catches its own exceptions, so one failing setting does not stop the later
            // ones.
            SetSetting(SettingShortcut.Wifi, mode.WiFi);

            SetSetting(SettingShortcut.AutoRotate, mode.AutoRotate);

            SetSetting(SettingShortcut.Sync, mode.AutoSync);

            SetSetting(SettingShortcut.Bluetooth, mode.Bluetooth);

            // The mode's SleepTimeout passes through CustomMode.GetSleepTimeoutValueFromIndex, and
            // the int overload writes that result unchanged.
            SetSetting(SettingShortcut.SleepTimeout, CustomMode.GetSleepTimeoutValueFromIndex(mode.SleepTimeout));

            SetSetting(SettingShortcut.Sound, mode.SoundMode);

            // Brightness level and auto flag are packed into one integer here and unpacked again
            // in SetSetting, which treats a negative value as automatic mode.
            SetSetting(SettingShortcut.Brightness, CustomMode.GetBrightnessSingleValue(mode.Brightness, mode.IsBrightnessAuto));
        }

        /// <summary>
        /// Invokes SystemSettingChanged event.
        /// </summary>
        /// <param name="mode">Custom mode</param>
        public void SystemSettingActivated(CustomMode mode)
        {
            // Raises the shared static event with the activated mode; with no subscribers, nothing
            // happens.
            if (onSystemSettingChanged != null)
            {
                onSystemSettingChanged(this, mode);
            }
        }
    }
}
