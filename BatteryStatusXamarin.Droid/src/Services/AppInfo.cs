/*
 * Reads package details from the Android PackageManager and sends event tracking and error reports
 * to Xamarin Insights. Each error report carries the place name, extra stack traces from
 * ExceptionHelper and device information.
 */
using System;
using BatteryStatusXamarin.Services;
using System.Collections.Generic;
using BatteryStatusXamarin.Droid.Helpers;
using Xamarin;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.AppInfo))]

namespace BatteryStatusXamarin.Droid.Services
{
	public class AppInfo: IAppInfo
	{
		public int VersionCode
		{
			get
			{
				// Each read queries PackageManager again; flags 0 ask for no extra package data.
				return global::Android.App.Application.Context.PackageManager.GetPackageInfo(global::Android.App.Application.Context.PackageName, 0).VersionCode;
			}
		}

		public string VersionName
		{
			get
			{
				return global::Android.App.Application.Context.PackageManager.GetPackageInfo(global::Android.App.Application.Context.PackageName, 0).VersionName;
			}
		}

		public string PackageName
		{
			get
			{
				return global::Android.App.Application.Context.PackageName;
			}
		}

		public void Trait(string name)
		{
			Insights.Track(name);
		}

		public void ExceptionReport(Exception ex, string place)
		{
			// The two trace strings are joined in order: the expanded trace first, then the
			// extracted traces.
			string additionalStackTrace = "";
			additionalStackTrace += ExceptionHelper.ExpandedStackTrace(ex);
			additionalStackTrace += ExceptionHelper.ExtractStackTraces(ex);
			// Every report is sent with Error severity.
			Insights.Report(ex, new Dictionary<string, string>{{"place", place}, {"AdditionalStackTrace", additionalStackTrace}, {"DeviceInfo", ExceptionHelper.GetDeviceInfo()}}, Insights.Severity.Error);
		}

	}
}
