/*
 * Three one-way Xamarin.Forms value converters for time and title-size bindings. Each one throws
 * from ConvertBack.
 */
namespace BatteryStatusXamarin.Converters
{
	using System;
	using System.Globalization;
	using Shared.Resources;
	using Xamarin.Forms;

	public class TimeSpanToTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var time = (TimeSpan)value;
			// Whole days are folded into truncated total hours. For example, 1 day 2 hours 5
			// minutes shows as 26 hours and 5 minutes.
			return string.Format("{0}{1} {2}{3}", (int)time.TotalHours, AppResources.HourFirstLetter, time.Minutes, AppResources.MinuteFirstLetter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class SecondsToStringTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the minutes component of the seconds is kept. For example, 3725 seconds is 1 h
			// 2 min 5 s, which gives 2 minutes.
			var time = TimeSpan.FromMinutes(TimeSpan.FromSeconds((int)value).Minutes);
			string formattedString;
			Shared.Helpers.ParseTime.ParseTimeToText(out formattedString, time, true);
			return formattedString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class PageTitleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The bound size is scaled to 70%, so 20 becomes 14.
			return (double)value * 0.7;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
