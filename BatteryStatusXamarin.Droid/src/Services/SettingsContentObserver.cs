/*
 * Watches system settings URIs and maps the last path segment of each change to a SettingShortcut.
 * When a segment is recognised, ShortcutsHelper is initialised with the application context. The
 * change is then raised on ShortcutsHelper's settings service and on this observer's own
 * SettingsService. Unrecognised segments raise nothing, and the base OnChange runs at the end
 * either way.
 */
using System;
using Android.Database;
using Android.OS;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.Droid.Helpers;
using Shared.Model;

namespace BatteryStatusXamarin.Droid.Services
{
	public class SettingsContentObserver : ContentObserver
	{
		SettingsService _settingsService;
		public SettingsContentObserver(Handler handler) : base(handler)
		{
			_settingsService = new SettingsService();
		}
			
		public override bool DeliverSelfNotifications()
		{
			return base.DeliverSelfNotifications();
		}

		public override void OnChange(bool selfChange)
		{
			base.OnChange(selfChange);
		}

		public override void OnChange(bool selfChange, global::Android.Net.Uri uri)
		{
			// Staying null means the segment was not recognised, and no event is raised.
			SettingShortcut? changedSetting = null;
			// Exact names are matched first; "screen_brightness" and "screen_brightness_mode" both
			// map to Brightness.
			switch(uri.LastPathSegment)
			{
				case "mobile_data":
					changedSetting = SettingShortcut.DataConnection;
					break;
				case "zen_mode":
					changedSetting = SettingShortcut.Sound;
					break;
				case "accelerometer_rotation":
					changedSetting = SettingShortcut.AutoRotate;
					break;
				case "screen_brightness":
					changedSetting = SettingShortcut.Brightness;
					break;
				case "screen_brightness_mode":
					changedSetting = SettingShortcut.Brightness;
					break;
				case "screen_off_timeout":
					changedSetting = SettingShortcut.SleepTimeout;
					break;
				default:
					// Both SDK branches map wifi_on, airplane_mode_on, mode_ringer and
					// bluetooth_on the same way.
					if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
					{
						if(uri.LastPathSegment == "wifi_on")
							changedSetting = SettingShortcut.Wifi;
						else
						{
							if(uri.LastPathSegment == "airplane_mode_on")
								changedSetting = SettingShortcut.AirplaneMode;
							else
							{
								if(uri.LastPathSegment == "mode_ringer")
									changedSetting = SettingShortcut.Sound;
								else
								{
									if(uri.LastPathSegment == "bluetooth_on")
										changedSetting = SettingShortcut.Bluetooth;
								}
							}
						}
					}
					else
					{
						if(uri.LastPathSegment == "wifi_on") 
							changedSetting = SettingShortcut.Wifi;
						else if(uri.LastPathSegment == "airplane_mode_on")
							changedSetting = SettingShortcut.AirplaneMode;
						else if(uri.LastPathSegment == "mode_ringer")
							changedSetting = SettingShortcut.Sound;
						else if(uri.LastPathSegment == "bluetooth_on")
							changedSetting = SettingShortcut.Bluetooth;
					}
					
					// location_mode is matched by name only on KitKat and later, but the substring
					// test below catches it on any version.
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
					{
						if(uri.LastPathSegment == "location_mode")
							changedSetting = SettingShortcut.LocationServices;
					}
							
					// These case-insensitive substring tests run last in the default branch and
					// override earlier matches; "low_power", for example, maps to BatterySaver on
					// Lollipop MR1 and later.
					if(uri.LastPathSegment.ToLower().Contains("location"))
						changedSetting = SettingShortcut.LocationServices;
					else if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1 && uri.LastPathSegment.ToLower().Contains("power"))
						changedSetting = SettingShortcut.BatterySaver;
					break;
			}
					
			if (changedSetting.HasValue)
			{
				if (changedSetting.HasValue)
				{
					// Init runs before SettingsServiceInstance is read, on every recognised
					// change.
					ShortcutsHelper.Init(global::Android.App.Application.Context);
					ShortcutsHelper.SettingsServiceInstance.InvokeSettingChanged(changedSetting.Value, global::Android.App.Application.Context);
					_settingsService.InvokeSettingChanged(changedSetting.Value, global::Android.App.Application.Context);
				}
			}				
					
			// The base handler runs after the change has been dispatched.
			base.OnChange(selfChange, uri);
		}
	}
}
