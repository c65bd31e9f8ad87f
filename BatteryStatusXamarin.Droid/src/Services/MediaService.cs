/*
 * Plays short sounds and speaks text for battery notifications. Sounds go through one static
 * MediaPlayer that each call stops and releases before creating a new one, so only the latest
 * sound plays. Speech takes two steps: PlayVoice stores the text and creates a TextToSpeech engine
 * with this object as its listener. OnInit then speaks the stored text once the engine reports
 * success. GetSoundName and GetTextForVoice map a setting index to a raw resource name or to a
 * spoken sentence; in GetTextForVoice, indexes 9 and 10 pick the short and the long variant.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Speech.Tts;
using Android.Media;
using Android.Util;
using BatteryStatusXamarin.Droid.Services;
using Java.Lang;
using Java.Util;
using Shared.Helpers;
using Shared.Model;
using Shared.Resources;
using Shared.Services;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.MediaService))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class MediaService : Java.Lang.Object, IMediaService, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// Static, so all instances share one player and a new sound always cuts off the previous
        /// one.
        /// </summary>
        private static MediaPlayer _mp = null;

        private static TextToSpeech _myTTS;
        private static string _speechText;

        public void PlaySound(string name)
        {
            // The previous player is stopped and released before it is replaced.
            if (_mp != null && _mp.IsPlaying)
                _mp.Stop();
            _mp?.Release();

            // The name is resolved to a res/raw resource id in this package; GetIdentifier returns
            // 0 when no such resource exists.
            var rawId = Application.Context.Resources.GetIdentifier(name, "raw", Application.Context.PackageName);
            _mp = MediaPlayer.Create(Application.Context, rawId);
            _mp.Start();
        }

        public void PlayDefaultNotificationSound()
        {
            if (_mp != null && _mp.IsPlaying)
                _mp.Stop();
            _mp?.Release();

            var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            // The default notification sound plays through the same shared player.
            _mp = MediaPlayer.Create(Application.Context, uri);
            _mp.Start();
        }

        public string GetSoundName(int index)
        {
            string name = "";

            // Only 0 and 2 to 8 map to names; index 1 and every other index give an empty string.
            switch (index)
            {
                case 0:
                    name = "silence";
                    break;
                case 2:
                    name = "sound1";
                    break;
                case 3:
                    name = "sound2";
                    break;
                case 4:
                    name = "sound3";
                    break;
                case 5:
                    name = "sound4";
                    break;
                case 6:
                    name = "sound5";
                    break;
                case 7:
                    name = "sound6";
                    break;
                case 8:
                    name = "sound7";
                    break;
            }

            return name;
        }

        public int GetSoundResourceId(int index)
        {
            string name = this.GetSoundName(index);
            // Unmapped indexes return -1; a mapped name with no matching raw resource gets 0 from
            // GetIdentifier.
            if (string.IsNullOrWhiteSpace(name))
                return -1;

            return Application.Context.Resources.GetIdentifier(name, "raw", Application.Context.PackageName);
        }

        /// <summary>
        /// Speech happens asynchronously in OnInit. A second call before initialisation finishes
        /// replaces the shared text and engine; the previous engine is shut down.
        /// </summary>
        public void PlayVoice(string text)
        {
            _speechText = text;
            _myTTS?.Shutdown();
            _myTTS = new Android.Speech.Tts.TextToSpeech(Application.Context, this);
        }

        public void OnInit([Android.Runtime.GeneratedEnum] OperationResult status)
        {
            // Any other status leaves the text unspoken, and nothing retries it.
            if (status.Equals(OperationResult.Success))
            {
                // Lollipop added the Speak overload that takes a Bundle and an utterance id, and
                // older versions use the older overload; Flush drops anything already queued.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    _myTTS.Speak(_speechText, QueueMode.Flush, null, null);
                else
                    _myTTS.Speak(_speechText, QueueMode.Flush, null);
            }
        }
        
        public string GetTextForVoice(int index, NotificationType notificationType, int batteryLevel, int batteryDrain, int drainMinutes)
        {
            string text = "";

            switch (notificationType)
            {
                case NotificationType.BatteryLow:
                    // Index 9 gives the title only; 10 gives the title plus detail. Example:
                    // BatteryLow, index 10, level 15 gives the title, a period, the low-battery
                    // message formatted with 15, and a closing period.
                    if (index == 9)
                    {
                        text = AppResources.ToastTitleBatteryLow;
                    }
                    else if (index == 10)
                    {
                        string msg = string.Format(AppResources.BatteryLowMessage, batteryLevel);

                        text = string.Format("{0}. {1}.", AppResources.ToastTitleBatteryLow, msg);
                    }
                    break;
                case NotificationType.BatteryFull:
                    if (index == 9)
                    {
                        text = AppResources.ToastTitleBatteryFull;
                    }
                    else if (index == 10)
                    {
                        text = string.Format("{0} {1}", AppResources.ToastMessageBatteryFull, AppResources.UnplugNow);
                    }
                    break;

                case NotificationType.BatteryDrain:
                    if (index == 9)
                    {
                        text = AppResources.ToastTitleBatteryDrain;
                    }
                    else if (index == 10)
                    {
                        // The drain message takes the drain, the minutes and a ParseTime value
                        // derived from drainMinutes as its three format arguments.
                        string m2 = string.Format(AppResources.ToastMessageBatteryDrain, batteryDrain, drainMinutes, ParseTime.GetResourcesForTime(drainMinutes, ParseTime.TimeType.Minute));

                        string m3 = string.Format(AppResources.BatteryLowMessage, batteryLevel);

                        text = string.Format("{0}. {1}. {2}.", AppResources.ToastTitleBatteryDrain, m2, m3);
                    }
                    break;
                case NotificationType.StartedCharging:
                    if (index == 9)
                    {
                        text = AppResources.SoundLabelStartedCharging1;
                    }
                    else if (index == 10)
                    {
                        text = AppResources.SoundLabelStartedCharging2;
                    }
                    break;
                case NotificationType.FinishedCharging:
                    if (index == 9)
                    {
                        text = AppResources.SoundLabelFinishedCharging1;
                    }
                    else if (index == 10)
                    {
                        text = AppResources.SoundLabelFinishedCharging2;
                    }
                    break;
            }

            // Unlisted notification types, and indexes other than 9 and 10, return an empty
            // string.
            return text;
        }
    }
}
