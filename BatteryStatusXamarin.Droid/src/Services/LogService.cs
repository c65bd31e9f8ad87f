/*
 * Exposes the Android log to shared code through the Xamarin.Forms dependency service, forwarding
 * every member to the static LogHelperDroid so that all instances share one log state.
 */
using BatteryStatusXamarin.Droid.Helpers;
using Shared.Model;
using Shared.Services;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.LogService))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class LogService : ILogService
    {
        public LogService()
        {

        }

        public List<LogItem> WholeLog
        {
            get
            {
                return LogHelperDroid.WholeLog;
            }
        }

        public List<LogItem> LogLastEntries
        {
            get
            {
                return LogHelperDroid.LogLastEntries;
            }
        }

        public void ReloadWholeLog()
        {
            // No state is kept here, so later reads of WholeLog go through the same helper this
            // reload acts on.
            LogHelperDroid.ReloadWholeLog();
        }
    }
}
