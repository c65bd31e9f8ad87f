/*
 * Holds the selected sound index for each of five battery notification types and reads them from
 * DbHelper in the background when the view model is built. When a user changes an index, its
 * setter stores the value through DbHelper and plays a preview through the IMediaService from
 * DependencyService. The _loading flag is set in LoadSettings and cleared on the main thread after
 * the loaded values are assigned. Between those two points, setters only update their field and
 * raise the change.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Shared.Helpers;
using Shared.Model;
using Xamarin.Forms;
using Shared.Services;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Command;

namespace BatteryStatusXamarin.ViewModel
{
    public class SettingsSoundsViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays true from LoadSettings until the loaded values are assigned to all five indexes, so
        /// those assignments are neither saved back nor played.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Backing fields for the five properties below. They stay 0 until the background load
        /// assigns them, so bindings first read 0.
        /// </summary>
        private int _soundBatteryLowSelectedIndex;
        private int _soundBatteryFullSelectedIndex;
        private int _soundBatteryDrainingSelectedIndex;
        private int _soundStartedChargingSelectedIndex;
        private int _soundFinishedChargingSelectedIndex;

        public SettingsSoundsViewModel()
        {
            // Starts the load and returns at once; the indexes keep their zero defaults until the
            // values read in the background have been set on the main thread.
            LoadSettings();
        }

        public void LoadSettings()
        {
            _loading = true;
            // There is plenty time to load DbHelper in the background, this will speed up this page loading
            Task.Run(() =>
            {
                // Keys are the property names taken through nameof, so renaming a property changes
                // the key it reads and writes. The second argument is 1 for low, full and
                // draining, and 0 for the two charging settings.
                var low = DbHelper.GetSetting(nameof(SoundBatteryLowSelectedIndex), 1);
                var full = DbHelper.GetSetting(nameof(SoundBatteryFullSelectedIndex), 1);
                var draining = DbHelper.GetSetting(nameof(SoundBatteryDrainingSelectedIndex), 1);
                var started = DbHelper.GetSetting(nameof(SoundStartedChargingSelectedIndex), 0);
                var finished = DbHelper.GetSetting(nameof(SoundFinishedChargingSelectedIndex), 0);

                // The values are set on the main thread, since the pickers are bound to them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each assignment goes through the property's setter. A loaded value equal to
                    // the field, such as started = 0 against the initial 0, returns early with no
                    // change raised. A differing one, such as low = 1 against 0, skips saving and
                    // playing because _loading is still true, then stores 1 and raises
                    // PropertyChanged.
                    SoundBatteryLowSelectedIndex = low;
                    SoundBatteryFullSelectedIndex = full;
                    SoundBatteryDrainingSelectedIndex = draining;
                    SoundStartedChargingSelectedIndex = started;
                    SoundFinishedChargingSelectedIndex = finished;

                    // This is cleared only after all five setters have run in the same main-thread
                    // callback, so picker changes from then on are saved and played.
                    _loading = false;
                });
            });
        }

        public int SoundBatteryLowSelectedIndex
        {
            get { return _soundBatteryLowSelectedIndex; }
            set
            {
                // Setting the current value again returns here, so nothing is saved, played or
                // raised.
                if (_soundBatteryLowSelectedIndex == value)
                    return;
                // Saving and playing happen before the field is updated and the change is raised.
                // The other four setters follow the same order with their own key and
                // NotificationType.
                SaveAndPlay(nameof(SoundBatteryLowSelectedIndex), value, NotificationType.BatteryLow);
                _soundBatteryLowSelectedIndex = value;
                RaisePropertyChanged(nameof(SoundBatteryLowSelectedIndex));
            }
        }

        public int SoundBatteryFullSelectedIndex
        {
            get { return _soundBatteryFullSelectedIndex; }
            set
            {
                if (_soundBatteryFullSelectedIndex == value)
                    return;
                SaveAndPlay(nameof(SoundBatteryFullSelectedIndex), value, NotificationType.BatteryFull);
                _soundBatteryFullSelectedIndex = value;
                RaisePropertyChanged(nameof(SoundBatteryFullSelectedIndex));
            }
        }

        public int SoundBatteryDrainingSelectedIndex
        {
            get { return _soundBatteryDrainingSelectedIndex; }
            set
            {
                if (_soundBatteryDrainingSelectedIndex == value)
                    return;
                SaveAndPlay(nameof(SoundBatteryDrainingSelectedIndex), value, NotificationType.BatteryDrain);
                _soundBatteryDrainingSelectedIndex = value;
                RaisePropertyChanged(nameof(SoundBatteryDrainingSelectedIndex));
            }
        }

        public int SoundStartedChargingSelectedIndex
        {
            get { return _soundStartedChargingSelectedIndex; }
            set
            {
                if (_soundStartedChargingSelectedIndex == value)
                    return;
                SaveAndPlay(nameof(SoundStartedChargingSelectedIndex), value, NotificationType.StartedCharging);
                _soundStartedChargingSelectedIndex = value;
                RaisePropertyChanged(nameof(SoundStartedChargingSelectedIndex));
            }
        }

        public int SoundFinishedChargingSelectedIndex
        {
            get { return _soundFinishedChargingSelectedIndex; }
            set
            {
                if (_soundFinishedChargingSelectedIndex == value)
                    return;
                SaveAndPlay(nameof(SoundFinishedChargingSelectedIndex), value, NotificationType.FinishedCharging);
                _soundFinishedChargingSelectedIndex = value;
                RaisePropertyChanged(nameof(SoundFinishedChargingSelectedIndex));
            }
        }

        /// <summary>
        /// Writes val under the given key and then plays the matching preview. It does nothing at
        /// all while _loading is true, so a value set in that window reaches the field but is not
        /// stored by DbHelper.
        /// </summary>
        private void SaveAndPlay(string property, int val, NotificationType notificationType)
        {
            if (_loading)
                return;
            DbHelper.SetSetting(property, val);
            PlaySound(val, notificationType);
        }

        /// <summary>
        /// Chooses how to preview by index. Index 9 or 10 takes the voice branch, 1 plays the
        /// service's default notification sound, and every other index, including 0, is looked up
        /// as a sound name.
        /// </summary>
        private void PlaySound(int index, NotificationType notificationType)
        {
            var mediaService = DependencyService.Get<IMediaService>();
            if (index == 9 || index == 10)
            {
                // Voice
                var voiceText = mediaService.GetTextForVoice(index, notificationType, 20, 7, 14);
                // The voice text is built from the index, the notification type and the fixed
                // values 20, 7 and 14. Nothing is spoken if it comes back null, empty or
                // whitespace.
                if (!string.IsNullOrWhiteSpace(voiceText))
                    mediaService.PlayVoice(voiceText);
            }
            else if (index == 1)
            {
                mediaService.PlayDefaultNotificationSound();
            }
            else
            {
                // Sound
                var soundFileName = mediaService.GetSoundName(index);
                // If GetSoundName gives null, empty or whitespace for the index, no sound is
                // played.
                if (!string.IsNullOrWhiteSpace(soundFileName))
                    mediaService.PlaySound(soundFileName);
            }
        }
    }
}
