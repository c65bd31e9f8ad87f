using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Widget;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Services;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using Shared.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.NotificationService))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class NotificationService : INotificationService
    {
        public NotificationService()
        {

        }

        /// <summary>
        /// async void: callers cannot await it or catch its exceptions, and the notification
        /// appears only after any retries finish.
        /// </summary>
        public async void StatusBarNotification(int icon, bool isCharging)
        {
            // The remote view for the notification
            RemoteViews remoteView = WidgetHelper.UpdateNotificationView(Application.Context);

            // The intent to be performed when the notification is clicked
            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            // The Pending intent for the notification
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

            // Create a new battery
            Battery battery = new Battery();
            // Picks the icon set: icon 1 uses the plain names, any other value the "2_" variant.
            string filterWhite = icon == 1 ? "" : "2_";
            string status = isCharging ? "charging_" : "";

            // Build the notification
            Notification.Builder builder = new Notification.Builder(Application.Context)
                .SetContentIntent(resultPendingIntent) // The intent to be performed
                .SetSmallIcon(Application.Context.Resources.GetIdentifier("ic_status_bar_" + filterWhite + status + battery.Level, "drawable", Application.Context.PackageName)) // The notification icon
                .SetOngoing(true) // The notification should be always shown
                .SetContent(remoteView); // The remote view contents

            // SetPriority needs API 16 and SetCategory, SetVisibility and SetColor need API 21, so
            // older devices skip them.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
            {
                builder.SetPriority(1); // Priority	
            }

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                builder.SetCategory("status"); // Category            
                builder.SetVisibility(NotificationVisibility.Public); // Lock screen visibility
            }

            // We try to build the notification several times.
            // In older devices when doing Build() several times it produces a NotFoundException
            Notification notification = null;
            // Up to five attempts with a 10 ms pause between them; if every Build() fails, no
            // notification is posted and the previous icon remains.
            for (int i = 0; i < 5; i++)
            {
                notification = BuildNotification(builder);
                if (notification != null)
                {
                    break;
                }
                else
                {
                    // Wait a few ms before retry
                    await Task.Delay(10);
                }
            }

            // Notifies NotificationManager
            if (notification != null)
            {
                (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(0, notification);
            }
        }

        /// <summary>
        /// Returns null instead of throwing so the retry loop in StatusBarNotification can try
        /// again.
        /// </summary>
        Notification BuildNotification(Notification.Builder builder)
        {
            try
            {
                return builder.Build();
            }
            catch { }
            return null;
        }

        public void RemoveStatusBarNotification()
        {
            (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Cancel(0);
        }

        public void NotificationBatteryLow(int batteryLevel)
        {
            // Get sound from preferences
            int selectedIndexSound = 1;
            lock (DbConnection.Connection)
            {
                selectedIndexSound = DbHelper.GetSetting(DbConnection.Connection, "SoundBatteryLowSelectedIndex", 1);
            }

            // The intent to be performed when the notification is active
            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            // The Pending intent for the notification
            PendingIntent pendingIntentBatteryLow = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

            // Colors
            int iconColor = unchecked((int)0xff27aae1);

            string battery = string.Format(AppResources.BatteryLowMessage, (batteryLevel));

            // Builder for the notification
            Notification.Builder builder = new Notification.Builder(Application.Context)
                .SetContentTitle(AppResources.ToastTitleBatteryLow) // Set notification title
                .SetContentText(battery) // Set notification battery percent
                .SetTicker(battery) // Set the "ticker text" which is sent to accessibility services
                .SetContentIntent(pendingIntentBatteryLow) // The intent to perform when the notification is clicked
                .SetSmallIcon(Resource.Drawable.LowBattery) // The icon of the notification
                .SetDefaults(NotificationDefaults.All); // The different notification settings

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
            {
                builder.SetPriority(1); // Priority	
            }

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                builder.SetCategory("status"); // Category            
                builder.SetVisibility(NotificationVisibility.Public); // Lock screen visibility
                builder.SetColor(iconColor); // Icon color

            }

            // Set the tone for the notification
            if (selectedIndexSound == 1)
            {
                // Replaces the earlier SetDefaults(All) with Sound only, so vibration and lights
                // from the defaults are dropped for this choice.
                builder.SetDefaults(NotificationDefaults.Sound);
            }
            else if (selectedIndexSound < 9)
            {
                int soundResourceId = new MediaService().GetSoundResourceId(selectedIndexSound);
                // A non-positive id means no bundled tone, so the notification keeps the defaults
                // set earlier.
                if (soundResourceId > 0)
                {
                    builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));
                }
            }
            else if (selectedIndexSound >= 9)
            {
                MediaService mediaService = new MediaService();
                // Set voice text depending on device language
                string voiceText = mediaService.GetTextForVoice(selectedIndexSound, NotificationType.BatteryLow, new Battery().Level, 0, 0);

                // Set notification in silence mode
                int soundResourceId = new MediaService().GetSoundResourceId(0);
                builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));

                // Tell us
                mediaService.PlayVoice(voiceText);
            }

            // Build the notification
            Notification notificationBatteryLow = builder.Build();

            // Notifies NotificationManager
            (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(1, notificationBatteryLow);
        }

        public void RemoveBatteryLowNotification()
        {
            (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Cancel(1);
        }

        public void NotificationBatteryFull(int refLevelMax, int batteryLevel)
        {
            // Get sound from preferences
            int selectedIndexSound = 1;
            lock (DbConnection.Connection)
            {
                selectedIndexSound = DbHelper.GetSetting(DbConnection.Connection, "SoundBatteryFullSelectedIndex", 1);
            }

            // The intent to be performed when the notification is active
            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            // The Pending intent for the notification
            PendingIntent pendingIntentBatteryFull = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

            int iconColor = unchecked((int)0xff27aae1);

            // Change message
            string toastTitle = refLevelMax == 100 ? AppResources.ToastTitleBatteryFull : AppResources.UnplugNow.Substring(0, AppResources.UnplugNow.Length - 1);
            string toastMessage = refLevelMax == 100 ? AppResources.ToastMessageBatteryFull : string.Format(AppResources.BatteryEndChargeNotification, batteryLevel);

            // Builder for the notification
            Notification.Builder builder = new Notification.Builder(Application.Context)
                .SetContentTitle(toastTitle) // Set notification title
                .SetContentText(toastMessage) // Set notification text
                .SetTicker(toastMessage) // Set the "ticker text" which is sent to accessibility services
                .SetContentIntent(pendingIntentBatteryFull) // The intent to perform when the notification is clicked
                .SetSmallIcon(Resource.Drawable.full) // The icon of the notification
                .SetDefaults(NotificationDefaults.All); // The different notification settings

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
            {
                builder.SetPriority(1); // Priority	
            }

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                builder.SetCategory("status"); // Category            
                builder.SetVisibility(NotificationVisibility.Public); // Lock screen visibility
                builder.SetColor(iconColor); // Icon color

            }

            // Set the tone for the notification
            if (selectedIndexSound == 1)
            {
                builder.SetDefaults(NotificationDefaults.Sound); // Set sound by defaults
            }
            else if (selectedIndexSound < 9)
            {
                int soundResourceId = new MediaService().GetSoundResourceId(selectedIndexSound);
                if (soundResourceId > 0)
                {
                    builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));
                }
            }
            else if (selectedIndexSound >= 9)
            {
                MediaService mediaService = new MediaService();
                // Set voice text depending on device language
                string voiceText = mediaService.GetTextForVoice(selectedIndexSound, NotificationType.BatteryFull, 0, 0, 0);

                // Set notification in silence mode
                int soundResourceId = new MediaService().GetSoundResourceId(0);
                builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));

                // Tell us
                mediaService.PlayVoice(voiceText);
            }

            // Build the notification
            Notification notificationBatteryFull = builder.Build();

            // Notifies NotificationManager
            (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(2, notificationBatteryFull);
        }

        public void RemoveBatteryFullNotification()
        {
            (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Cancel(2);
        }

        public void NotificationBatteryDrain()
        {
            double sensitivity = 10;

            // Get our values from preferences
            int selectedIndexBatteryDrainSensitivity = 1;
            int selectedIndexSoundDrain = 1;
            DateTime notificationLast;
            lock (DbConnection.Connection)
            {
                selectedIndexBatteryDrainSensitivity = DbHelper.GetSetting(DbConnection.Connection, "BatteryDischargingFastSensitivitySelectedIndex", 1);
                selectedIndexSoundDrain = DbHelper.GetSetting(DbConnection.Connection, "SoundBatteryDrainingSelectedIndex", 1);
                notificationLast = DbHelper.GetSetting(DbConnection.Connection, "NotificationBatteryDrainLast", default(DateTime), true);
            }

            // Lower selected index means a larger drop is needed: 0 needs 10 points, 1 needs 7, 2
            // needs 3; any other index keeps 10.
            switch (selectedIndexBatteryDrainSensitivity)
            {
                case 0:
                    sensitivity = 10;
                    break;
                case 1:
                    sensitivity = 7;
                    break;
                case 2:
                    sensitivity = 3;
                    break;
            }

            // Only readings newer than the last drain alert are considered, so one discharge does
            // not alert repeatedly.
            Tuple<int, TimeSpan> drain = BatteryDrain(notificationLast, sensitivity);

            if (drain.Item1 >= sensitivity)
            {
                // The intent to be performed when the notification is active
                Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
                resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                // The Pending intent for the notification
                PendingIntent pendingIntentBatteryDrain = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

                // Rounded to whole minutes for the message; 10.6 minutes shows as 11.
                int minutes = (int)Math.Round(drain.Item2.TotalMinutes, 0);
                Battery battery = new Battery();

                // Colors
                int iconColor = unchecked((int)0xff27aae1);

                // Change message and title
                string batteryPercentMessage = String.Format(AppResources.ToastMessageBatteryDrain, drain.Item1, minutes, ParseTime.GetResourcesForTime(minutes, ParseTime.TimeType.Minute));
                string batteryLevel = String.Format(AppResources.BatteryLowMessage, battery.Level);
                string battString = String.Format("{0}. {1}.", batteryPercentMessage, batteryLevel);

                // Builder for the notification
                Notification.Builder builder = new Notification.Builder(Application.Context)
                    .SetContentTitle(AppResources.ToastTitleBatteryDrain) // Set notification title
                    .SetContentText(battString) // Set notification text
                    .SetTicker(battString) // Set the "ticker text" which is sent to accessibility services
                    .SetContentIntent(pendingIntentBatteryDrain) // The intent to perform when the notification is clicked
                    .SetSmallIcon(Resource.Drawable.Draining) // The icon of the notification
                    .SetDefaults(NotificationDefaults.All); // The different notification settings

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
                {
                    builder.SetPriority(1); // Priority	
                }

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                {
                    builder.SetCategory("status"); // Category            
                    builder.SetVisibility(NotificationVisibility.Public); // Lock screen visibility
                    builder.SetColor(iconColor); // Icon color

                }

                // Set the tone for the notification
                if (selectedIndexSoundDrain == 1)
                {
                    builder.SetDefaults(NotificationDefaults.Sound); // Set sound by defaults
                }
                else if (selectedIndexSoundDrain < 9)
                {
                    int soundResourceId = new MediaService().GetSoundResourceId(selectedIndexSoundDrain);
                    if (soundResourceId > 0)
                    {
                        builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));
                    }
                }
                else if (selectedIndexSoundDrain >= 9)
                {
                    MediaService mediaService = new MediaService();
                    // Set voice text depending on device language
                    string voiceText = mediaService.GetTextForVoice(selectedIndexSoundDrain, NotificationType.BatteryDrain, battery.Level, drain.Item1, minutes);

                    // Set notification in silence mode
                    int soundResourceId = new MediaService().GetSoundResourceId(0);
                    builder.SetSound(Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + soundResourceId));

                    // Tell us
                    mediaService.PlayVoice(voiceText);
                }

                // Build the notification
                Notification notificationBatteryDrain = builder.Build();

                // Notifies NotificationManager
                (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(BroadcastManager.NotificationId++, notificationBatteryDrain);

                // Uppgrade the last time a notification was displayed
                lock (DbConnection.Connection)
                {
                    // Stores the time of the newest reading rather than the current time, so the
                    // next BatteryDrain call starts comparing from the reading that triggered this
                    // alert.
                    DbHelper.SetSetting(DbConnection.Connection, "NotificationBatteryDrainLast", LogHelperDroid.LogLastEntries.Last().Time);
                }
            }
        }

        public void RemoveBatteryDrainNotifications()
        {
            NotificationManager notificationManager = (Application.Context.GetSystemService(Context.NotificationService) as NotificationManager);
            // Ids 0, 1 and 2 belong to the status bar, low and full notifications, so drain ids
            // start at 3. The upper bound is copied into lastId first because the counter is
            // decremented inside the loop.
            for (int lastId = BroadcastManager.NotificationId, i = 3; i < lastId; i++)
            {
                notificationManager.Cancel(i);
                BroadcastManager.NotificationId--;
            }
        }

        /// <summary>
        /// Detects if the battery is draining too fast
        /// </summary>
        /// <param name="from">Since the notification was last shown. To know where to detect it</param>
        /// <param name="sensitivity">Selected sensitivity</param>
        /// <returns>Discharge percentage and time elapsed since then</returns>
        public Tuple<int, TimeSpan> BatteryDrain(DateTime from, double sensitivity)
        {
            // Readings more than this many minutes older than the newest one are never used as the
            // starting point of a drain measurement.
            int minutesLimit = 35; // Minutes max between entries
            // Stays -1 when no usable starting reading is found, so callers comparing it against a
            // positive sensitivity never alert.
            int percent = -1;
            TimeSpan totalTime = TimeSpan.Zero;

            if (LogHelperDroid.LogLastEntries.Count > 1)
            {
                LogItem last = LogHelperDroid.LogLastEntries.Last();
                // Walks WholeLog backwards from the entry before the end, while "last" comes from
                // LogLastEntries, so both lists are expected to end with the same reading.
                for (int i = LogHelperDroid.WholeLog.Count - 2; i >= 0; i--)
                {
                    TimeSpan time = (last.Time - LogHelperDroid.WholeLog[i].Time).Duration();

                    // If the battery started charging, break
                    if (LogHelperDroid.WholeLog[i].IsCharging)
                    {
                        // The measurement starts at the reading just after the charging one, since
                        // the drop can only be counted from the moment charging stopped.
                        TimeSpan chargingTime = (last.Time - LogHelperDroid.WholeLog[i + 1].Time).Duration();
                        // Under one minute of discharge is too short to judge, and over the limit
                        // is too long to call fast, so percent stays unchanged in both cases.
                        if (chargingTime.TotalMinutes >= 1 && chargingTime.TotalMinutes <= minutesLimit)
                        {
                            percent = LogHelperDroid.WholeLog[i + 1].Percent - last.Percent;
                            totalTime = chargingTime;
                        }
                        break;
                    }

                    // Time to stop
                    if (LogHelperDroid.WholeLog[i].Time < from)
                    {
                        // Uses the oldest reading still at or after "from", the entry after this
                        // one.
                        totalTime = (last.Time - LogHelperDroid.WholeLog[i + 1].Time).Duration();
                        if (totalTime.TotalMinutes <= minutesLimit)
                        {
                            percent = LogHelperDroid.WholeLog[i + 1].Percent - last.Percent;
                        }
                        break;
                    }
                    else if (i == 0)
                    {
                        totalTime = time;
                        if (totalTime.TotalMinutes <= minutesLimit)
                        {
                            percent = LogHelperDroid.WholeLog[i].Percent - last.Percent;
                        }
                        break;
                    }

                    // Keep searching if conditions are met
                    if (time.TotalMinutes >= 1 && time.TotalMinutes <= minutesLimit)
                    {
                        percent = LogHelperDroid.WholeLog[i].Percent - last.Percent;
                        totalTime = time;

                        // Dectected fast discharge. Break
                        if (percent >= sensitivity)
                        {
                            break;
                        }
                    }
                }
            }

            // Item1 is the percentage points lost (positive while discharging), Item2 the time
            // that loss took.
            return new Tuple<int, TimeSpan>(percent, totalTime);
        }
    }
}
