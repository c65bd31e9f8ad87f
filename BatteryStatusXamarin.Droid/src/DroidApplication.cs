/*
 * Application object that installs process-wide crash reporting and keeps the current-activity
 * plugin pointed at the activity most recently created, started or resumed. OnCreate subscribes
 * the unhandled-exception handler and registers this object for activity lifecycle callbacks.
 * Dispose and OnTerminate undo those two registrations. A crash is reported to Insights with the
 * stack traces of its whole inner-exception chain plus device details.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using Android.App;
using Android.Runtime;
using Plugin.CurrentActivity;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.ViewModel;
using Android.Content;
using Android.OS;
using System.Collections.Generic;
using Android.Views.InputMethods;
using Shared.Resources;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Services;
using Xamarin;
using BatteryStatusXamarin.Droid.Receivers;
using System.Globalization;

namespace BatteryStatusXamarin.Droid
{
    [Application(Debuggable = false)]
    public class DroidApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// This handle constructor lets the Android runtime create the managed instance for the
        /// Java-side application object.
        /// </summary>
        public DroidApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();

            AndroidEnvironment.UnhandledExceptionRaiser += DroidApplication_UnhandledExceptionHandler;

            // Hack to initialize the Hijri calendar to avoid a bug when using it the first time 
 
            var lang = Resources.Configuration.Locale.Language.ToLower();
            // A calendar instance is created up front only for Thai and Arabic locales. Every
            // other language skips this step.
            if (lang.StartsWith("th"))
                new ThaiBuddhistCalendar();
            else if (lang.StartsWith("ar"))
                new UmAlQuraCalendar();

            RegisterActivityLifecycleCallbacks(this);
        }

        async void DroidApplication_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            string additionalStackTrace = "";
            Exception exception = e.Exception;
            // Walks from the outer exception through each InnerException and appends one expanded
            // trace per level, so a wrapped failure keeps the trace of its root cause.
            while (exception != null)
            {
                additionalStackTrace += ExceptionHelper.ExpandedStackTrace(exception);
                exception = exception.InnerException;
            }

            additionalStackTrace += ExceptionHelper.ExtractStackTraces(e.Exception);

            Exception source = e.Exception;
            // The report carries the combined trace text and the device info next to the exception
            // itself, under fixed keys, with "place" naming this handler.
            Dictionary<string, string> extraData = new Dictionary<string, string>();
            extraData.Add("place", "DroidApplication_UnhandledExceptionHandler");
            extraData.Add("AdditionalStackTrace", additionalStackTrace);
            extraData.Add("DeviceInfo", ExceptionHelper.GetDeviceInfo());

            Insights.Report(source, extraData, Insights.Severity.Error);
            await Insights.Save();
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= DroidApplication_UnhandledExceptionHandler;
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lists every public property of the exception's runtime type as one "Name = Value" line,
        /// with null values shown as empty text. The property values are only read when String.Join
        /// enumerates the query.
        /// </summary>
        public static string GetExceptionDetails(Exception exception)
        {
            IEnumerable<string> properties = exception.GetType().GetProperties()
                .Select(property => new
                {
                    property.Name,
                    Value = property.GetValue(exception, null)
                })
                .Select(x => String.Format("{0} = {1}", x.Name, x.Value != null ? x.Value.ToString() : String.Empty));

            return String.Join("\n", properties);
        }


        #region IActivityLifecycleCallbacks implementation

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// The created, started and resumed callbacks all store the activity, so the plugin follows
        /// whichever activity came forward last. The other callbacks leave it unchanged.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        #endregion
    }
}
