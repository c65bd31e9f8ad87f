/*
 * Decides when to prompt the user for feedback, counting each call to Notify as one use. Counters,
 * dates and thresholds are persisted through DbHelper settings. The first prompt needs both enough
 * uses and enough days since the stored start date. After that, a prompt is due again whenever the
 * remind-later interval has passed since the last one. Disable sets a flag that makes Notify
 * return false from then on.
 */
using System;
using Shared.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Helpers
{
    public static class FeedbackReminderHelper
    {
        private static int _timeUntilPromptDefault = 5;

        private static int usesUntilPromptDefault = 7;
        private static int remindLaterTimeToWaitDefault = 2;

        private static TimeSpan _timeUntilPrompt = TimeSpan.FromDays(_timeUntilPromptDefault);
        private static int _usesUntilPrompt = usesUntilPromptDefault;
        private static TimeSpan _remindLaterTimeToWait = TimeSpan.FromDays(remindLaterTimeToWaitDefault);

        /// <summary>
        /// The setter stores only whole days, so a span such as 1.5 days is saved as 1 and read
        /// back as 1 on the next Notify.
        /// </summary>
        public static TimeSpan TimeUntilPrompt
        {
            get
            {
                return _timeUntilPrompt;
            }
            set
            {
                DbHelper.SetSetting("RateHelperTimeUntilPrompt", value.Days);
                _timeUntilPrompt = value;
            }
        }

        public static int UsesUntilPrompt
        {
            get
            {
                return _usesUntilPrompt;
            }
            set
            {
                DbHelper.SetSetting("RateHelperUsesUntilPrompt", value);
                _usesUntilPrompt = value;
            }
        }

        public static TimeSpan RemindLaterTimeToWait
        {
            get
            {
                return _remindLaterTimeToWait;
            }
            set
            {
                DbHelper.SetSetting("RateHelperRemindLaterTimeToWait", value.Days);
                _remindLaterTimeToWait = value;
            }
        }

        public static bool Notify()
        {
            try
            {
                var usesCount = 0;
                DateTime startDate, nextStartDate;
                bool firstTimeShown = false;
                var disabled = DbHelper.GetSetting("RateHelperDisabled", false);
                // Reloads the three thresholds and writes them back through the setters, falling
                // back to 5 days, 7 uses and 2 days when nothing is stored.
                TimeUntilPrompt = TimeSpan.FromDays(DbHelper.GetSetting("RateHelperTimeUntilPrompt", _timeUntilPromptDefault));
                UsesUntilPrompt = DbHelper.GetSetting("RateHelperUsesUntilPrompt", usesUntilPromptDefault);
                RemindLaterTimeToWait = TimeSpan.FromDays(DbHelper.GetSetting("RateHelperRemindLaterTimeToWait", remindLaterTimeToWaitDefault));
                // The usage counter is incremented and saved before the disabled check, so uses
                // keep counting after Disable.
                usesCount = DbHelper.GetSetting("RateHelperCurrentUsage", usesCount);
                DbHelper.SetSetting("RateHelperCurrentUsage", ++usesCount);
                // Without a stored start date the current time is used, which makes the days
                // condition false on that call.
                startDate = DbHelper.GetSetting("RateHelperStartDate", DateTime.UtcNow);
                nextStartDate = DbHelper.GetSetting("RateHelperStartDateNext", DateTime.UtcNow);
                firstTimeShown = DbHelper.GetSetting("RateHelperFirstTimeShown", false);
                if (disabled)
                {
                    return false;
                }
                // Example with defaults: on the seventh call usesCount is 7, meeting the 7 uses.
                // If the stored start date is at least 5 days old, the first prompt is recorded
                // and the remind-later clock starts now.
                if (!firstTimeShown && usesCount >= UsesUntilPrompt && DateTime.UtcNow >= startDate.Add(TimeUntilPrompt))
                {
                    DbHelper.SetSetting("RateHelperFirstTimeShown", true);
                    DbHelper.SetSetting("RateHelperStartDateNext", DateTime.UtcNow);
                    return true;
                }
                // After the first prompt only time matters. With the default 2 days, a call 2 or
                // more days after the last prompt returns true and restarts the clock.
                if (firstTimeShown && (DateTime.UtcNow >= nextStartDate.Add(RemindLaterTimeToWait)))
                {
                    DbHelper.SetSetting("RateHelperStartDateNext", DateTime.UtcNow);
                    return true;
                }
            }
            catch
            {
            }
            // Any exception from the settings store is swallowed and reported as no prompt.
            return false;
        }

        public static void Disable()
        {
            DbHelper.SetSetting("RateHelperDisabled", true);
        }
    }
}
