/*
 * Keeps a cached list of quick-setting tiles, one per SettingShortcut value, and sets each tile's
 * colour, icon, bar width and extra text from that setting's current raw value. Init fills the
 * cache on first use from the SettingsService's current states. The service's OnSettingChanged
 * event pushes new values through SetShortcutState back into the same list. A tap goes through
 * ShortcutInvoke, which does one of three things: opens the system settings page, starts
 * MainActivity to ask for a missing permission, or changes the setting through the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;
using BatteryStatusXamarin.Droid.Services;
using BatteryStatusXamarin.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Shared.Model;
using Shared.Resources;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class ShortcutsHelper
    {
        /// <summary>
        /// Background for inactive tiles. SetShortcutState switches Color between this and
        /// SettingActiveColor.
        /// </summary>
        public static readonly Color SettingBgColor = Color.FromHex("#383838");
        public static readonly Color SettingActiveColor = Color.FromHex("#36a4cf");

        /// <summary>
        /// Cache shared by all accessors. Init fills it, and OnSettingChanged replaces items at
        /// their index.
        /// </summary>
        private static List<Shortcut> _allShortcuts;

        private static SettingsService _settingsServiceInstance;

        /// <summary>
        /// Created on first access and subscribed to OnSettingChanged at that point, so later
        /// setting changes reach the cached list.
        /// </summary>
        public static SettingsService SettingsServiceInstance
        {
            get
            {
                if (_settingsServiceInstance != null)
                    return _settingsServiceInstance;

                _settingsServiceInstance = new SettingsService();
                _settingsServiceInstance.OnSettingChanged += OnSettingChanged;

                return _settingsServiceInstance;
            }
        }

        public static void Init(Context context)
        {
            // Built only when missing or empty, and always with live setting states (config
            // false).
            if (_allShortcuts == null || _allShortcuts.Count == 0)
            {
                _allShortcuts = CreateShortcuts(context, false);
            }
        }

        public static int GetShortcutsCount(Context context)
        {
            Init(context);

            return _allShortcuts.Count;
        }

        public static Shortcut GetShortcut(Context context, int index)
        {
            Init(context);

            // index must be from 0 to GetShortcutsCount - 1, or the list indexer throws.
            return _allShortcuts[index];
        }

        public static Shortcut GetShortcut(Context context, SettingShortcut shortcut)
        {
            Init(context);

            // Null when the id has no tile, e.g. BatterySaver on devices where CreateShortcuts
            // skips it.
            return _allShortcuts.FirstOrDefault(x => x.Id == shortcut);
        }

        public static void OnSettingChanged(object sender, EventArgs<Tuple<SettingShortcut,int>> e)
        {
            // The event value pairs a shortcut id with its new raw value. Ids without a tile are
            // ignored.
            var item = _allShortcuts.FirstOrDefault(x => x.Id == e.Value.Item1);

            if (item == null)
                return;

            // SetShortcutState changes and returns the same object, which is stored back at its
            // own position.
            _allShortcuts[_allShortcuts.IndexOf(item)] = SetShortcutState(item, e.Value.Item2);
        }

        public static List<Shortcut> CreateShortcuts(Context context, bool config)
        {
            var ret = new List<Shortcut>();

            // In config mode no states are read and setting stays null. It is only used in the
            // !config branch.
            var setting = !config ? SettingsServiceInstance.CheckSettingsState(context) : null;
            var androidVersion = new Services.Device().SdkVersion;

            foreach (SettingShortcut type in Enum.GetValues(typeof(SettingShortcut)))
            {
                // The battery saver tile is left out below LollipopMr1, so the list length and
                // indices depend on the device version.
                if (type == SettingShortcut.BatterySaver && androidVersion < BatteryStatusXamarin.Services.AndroidVersionCodes.LollipopMr1)
                {
                    continue;
                }

                // The label uses the resource key "Shortcut" plus the enum name, and the icon uses
                // the lower-case name, e.g. Wifi gives ic_wifi_white.png.
                var item = new Shortcut
                {
                    Id = type,
                    Name = AppResources.ResourceManager.GetString("Shortcut" + type),
                    Icon = string.Format("ic_{0}_white.png", type.ToString().ToLower()),
                    Color = SettingBgColor,
                };

                if (!config)
                {
                    // Tiles with no entry in the state map keep the inactive default look.
                    if (setting.ContainsKey(type))
                    {
                        item = SetShortcutState(item, setting[type]);
                    }
                }
                else if(type == SettingShortcut.Brightness || type == SettingShortcut.Sound)
                {
                    // Config mode gives Brightness and Sound a fixed value of 2. Sound then shows
                    // as on, and brightness shows the lowest icon with a bar width of (int)(100 /
                    // 255.0) = 0.
                    item = SetShortcutState(item, 2);
                }

                ret.Add(item);
            }
            
            return ret;
        }

        public static Shortcut SetShortcutState(Shortcut item, int value)
        {
            item.SettingValue = value;

            if (item.Id == SettingShortcut.Brightness)
            {
                // A negative brightness is shown as automatic mode: transparent bar colour, zero
                // width and the auto icon.
                if (value < 0)
                {
                    item.Color2 = Color.FromHex("#0036a4cf");
                    item.Bg2Width = 0;
                    item.Icon = "ic_brightness_auto_white.png";
                }
                else
                {
                    item.Color2 = SettingActiveColor;
                    // Maps 0..255 onto a bar width of 0..50, e.g. 128 gives (int)(6400 / 255.0) =
                    // 25.
                    item.Bg2Width = (int) (value*50/255.0);

                    // Icon buckets are below 63, 63 to 126, 127 to 190, 191 to 254, and 255 or
                    // more.
                    if (value >= 0 && value < 63)
                        item.Icon = "ic_brightness_0_white.png";
                    if (value >= 63 && value < 127)
                        item.Icon = "ic_brightness_25_white.png";
                    if (value >= 127 && value < 191)
                        item.Icon = "ic_brightness_50_white.png";
                    if (value >= 191 && value < 255)
                        item.Icon = "ic_brightness_75_white.png";
                    if (value >= 255)
                        item.Icon = "ic_brightness_100_white.png";
                }
            }
            else if (item.Id == SettingShortcut.SleepTimeout)
            {
                // Values are milliseconds. Anything above 15000 shows as active.
                item.Color = value > 15000 ? SettingActiveColor : SettingBgColor;

                // Under one minute the text shows whole seconds, e.g. 30000 gives 30 plus the
                // seconds letter. Otherwise it shows whole minutes, e.g. 120000 gives 2 plus the
                // minutes letter.
                if (value < 60000)
                {
                    item.ExtraText = string.Format("{0} {1}", value / 1000, AppResources.SecondFirstLetter);
                }
                else
                {
                    item.ExtraText = string.Format("{0} {1}", value / 60000, AppResources.MinuteFirstLetter);
                }
            }
            else if (item.Id == SettingShortcut.Sound)
            {
                // 2 means on, 1 vibrate, and any other value mute. Only 2 colours the tile as
                // active.
                item.Color = value == 2 ? SettingActiveColor : SettingBgColor;
                item.Icon = value == 2 ? "ic_sound_on_white.png" : (value == 1 ? "ic_sound_vibrate_white.png" : "ic_sound_mute_white.png");
            }
            else
            {
                // All remaining tiles count as active for any value of 1 or more.
                item.Color = value >= 1 ? SettingActiveColor : SettingBgColor;
            }

            return item;
        }

        /// <summary>
        /// Being async void, callers cannot await it. Every exception, including those raised after
        /// the await, ends in the empty catch.
        /// </summary>
        public static async void ShortcutInvoke(Context context, SettingShortcut id)
        {
            try
            {
                new AnalyticsManager().SetEvent(context, "SettingShortcut", "SettingShortcut Tap", id.ToString());

                Init(context);

                // These tiles are never toggled here. A tap only opens their settings page.
                if (id == SettingShortcut.BatteryUsage || id == SettingShortcut.Notifications || id == SettingShortcut.LocationServices || id == SettingShortcut.Nfc
                    || id == SettingShortcut.Sync || id == SettingShortcut.Tethering || id == SettingShortcut.BatterySaver || id == SettingShortcut.Bluetooth ||
                    id == SettingShortcut.Wifi || id == SettingShortcut.DataConnection)
                {
                    SettingsServiceInstance.OpenSetting(id, context);
                    return;
                }

                var hasPermission = true;

                if (id == SettingShortcut.Flashlight)
                {
                    // The camera permission check may start MainActivity and return false, and
                    // then nothing is toggled.
                    hasPermission = await CheckCameraPermission(context);
                }
                else if (id == SettingShortcut.Brightness || id == SettingShortcut.AutoRotate || id == SettingShortcut.SleepTimeout)
                {
                    // These three tiles need permission to write system settings. When it is
                    // missing, MainActivity is started and the tap ends.
                    if (!CheckSettingsPermission(context, id))
                        return;
                }

                if (!hasPermission)
                {
                    return;
                }

                // SetSetting returning -100 sends the user to the setting's page instead.
                if (SettingsServiceInstance.SetSetting(id, context) == -100)
                {
                    // Open settings
                    SettingsServiceInstance.OpenSetting(id, context);
                }
                else 
                if (id == SettingShortcut.Reminders || id == SettingShortcut.Flashlight)
                {
                    // Only Reminders and Flashlight get an explicit InvokeSettingChanged call
                    // after a successful change.
                    SettingsServiceInstance.InvokeSettingChanged(id, context);
                }
            }
            catch (Exception)
            {
            }
        }

        private static async Task<bool> CheckCameraPermission(Context context)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (status != PermissionStatus.Granted)
                {
                    // Started from a non-activity context, hence NewTask. The openSource extra
                    // names this permission case.
                    var intent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    intent.PutExtra("openSource", "WidgetCameraPermission");
                    context.StartActivity(intent);
                    return false;
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Errors while checking also count as not granted.
            return false;
        }

        private static bool CheckSettingsPermission(Context context, SettingShortcut id)
        {
            try
            {
                if (!SettingsServiceInstance.CanWriteSettings(context))
                {
                    var intent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    intent.PutExtra("openSource", "WidgetSettingsPermission");
                    // Besides openSource, the tapped shortcut's enum name is passed along.
                    intent.PutExtra("SettingShortcutId", id.ToString());
                    context.StartActivity(intent);
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
            }
            // A failure counts as no permission, so the tap does nothing.
            return false;
        }
    }
}
