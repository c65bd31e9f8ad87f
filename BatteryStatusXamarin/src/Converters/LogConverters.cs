/*
 * Turns log data into display values: colors from battery-level thresholds stored in settings, bar
 * widths scaled to the display, short dates, signed hourly change text, icon names and
 * remaining-time text.
 */
namespace BatteryStatusXamarin.Converters {
	using System;
	using System.Globalization;
	using BatteryStatusXamarin.Helpers;
	using BatteryStatusXamarin.Model;
	using BatteryStatusXamarin.Services;
	using Shared.Helpers;
	using Shared.Resources;
	using Xamarin.Forms;

	public static class LogConverters {
		public static Color PercentToColor(int percentage) {
			// With the default thresholds 70 and 35, 80% is green, 50% is orange and exactly 35%
			// is red, because both tests are strict.
			if (percentage > SettingsHelper.GetSetting("BatteryLevelThresholdHigh", 70)) {
				return GlobalConstants.GreenColor;
			} else if (percentage > SettingsHelper.GetSetting("BatteryLevelThresholdMedium", 35)) {
				return GlobalConstants.OrangeColor;
			}

			return GlobalConstants.RedColor;
		}

		public static int PercentToWidth(int percentage) {
			double maxWidth = DependencyService.Get<IDisplay>().WidthPx;
			// The percentage scales the display width in pixels and is clamped to that range. For
			// a width of 1080, 50 gives 540 and 120 gives 1080.
			var width = maxWidth * percentage / 100;
			return (int)(width < 0 ? 0 : width > maxWidth ? maxWidth : width);
		}

		public static string ToShortDate(this DateTime value) {
			var dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
			// Full month names become abbreviations, so a pattern like "MMMM dd" becomes "MMM dd".
			dateFormat = dateFormat.Replace("MMMM", "MMM");
			return value.ToString(dateFormat);
		}

		public static string PercentChangeToString(double value) {
			// Rounding to one decimal makes 2.34 show as ▲+2.3 and -0.04 show as "----". Negative
			// values already carry their minus sign.
			value = Math.Round(value, 1);

			if (value > 0) {
				return "▲+" + value + "%/" + AppResources.HourFirstLetter;
			} else if (value < 0) {
				return "▼" + value + "%/" + AppResources.HourFirstLetter;
			}

			return "----";
		}

		public static Color PercentChangeToColor(double value) {
			// The rounding matches PercentChangeToString, so a change shown as "----" is always
			// grey.
			value = Math.Round(value, 1);
			if (value > 0)
				return GlobalConstants.GreenColor;
			if (value < 0)
				return GlobalConstants.RedColor;

			return Color.FromRgb(200, 200, 200);
		}

		public static string BoolToImageName(bool value, string type) {
			// For example, "Wifi" with true gives "ic_wifi_on".
			type = type.ToLower();
			if (value == false) {
				return "ic_" + type;
			} else {
				return "ic_" + type + "_on";
			}
		}

		public static string TicksToTimeSpan(long value, bool isCharging) {
			string formattedString = "";
			if (isCharging) {
				// While charging, the tick value is ignored.
				formattedString = AppResources.ChargingText;
			} else {
				ParseTime.ParseTimeToText(out formattedString, TimeSpan.FromTicks(value), false);
			}

			return formattedString;
		}
	}
}
