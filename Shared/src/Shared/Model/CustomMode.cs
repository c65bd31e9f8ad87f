/*
 * Describes a stored custom mode of device settings and converts its sleep timeout and brightness
 * fields between stored and UI forms.
 */
using SQLite;

namespace Shared.Model {
    public class CustomMode {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }

        public bool IsEnabled { get; set; }
        public bool WiFi { get; set; }
        public bool Bluetooth { get; set; }
        public bool AutoRotate { get; set; }
        public bool AutoSync { get; set; }
        public int Brightness { get; set; }
        public bool IsBrightnessAuto { get; set; }
        public int SleepTimeout { get; set; }
        public int SoundMode { get; set; }

        /// <summary>
        /// Maps a timeout in milliseconds to its position in a seven-entry list, from 15000 at 0 up
        /// to 1800000 at 6; any other value falls back to 0.
        /// </summary>
        public static int GetSleepTimeoutIndexFromValue(int value) {
            var index = 0;

            switch (value) {
                case 15000:
                    index = 0;
                    break;

                case 30000:
                    index = 1;
                    break;

                case 60000:
                    index = 2;
                    break;

                case 120000:
                    index = 3;
                    break;

                case 300000:
                    index = 4;
                    break;

                case 600000:
                    index = 5;
                    break;

                case 1800000:
                    index = 6;
                    break;
            }

            return index;
        }

        /// <summary>
        /// Inverse of GetSleepTimeoutIndexFromValue, returning seconds times 1000: index 3 gives
        /// 120000, and an index outside 0 to 6 gives 15000.
        /// </summary>
        public static int GetSleepTimeoutValueFromIndex(int index) {
            const int m = 1000;
            var s = 15;

            switch (index) {
                case 0:
                    s = 15;
                    break;

                case 1:
                    s = 30;
                    break;

                case 2:
                    s = 60;
                    break;

                case 3:
                    s = 120;
                    break;

                case 4:
                    s = 300;
                    break;

                case 5:
                    s = 600;
                    break;

                case 6:
                    s = 1800;
                    break;
            }

            return s * m;
        }

        /// <summary>
        /// Packs brightness and its auto flag into one int. Manual values stay as they are and auto
        /// values become -value - 1, so 0 with auto gives -1 and never collides with manual 0.
        /// </summary>
        public static int GetBrightnessSingleValue(int value, bool auto) {
            return auto ? -value - 1 : value;
        }

        /// <summary>
        /// Recovers the brightness from a packed value, where any negative input means auto; -101
        /// yields 100.
        /// </summary>
        public static int GetBrightnessNormalValue(int singleValue) {
            return singleValue >= 0 ? singleValue : -(singleValue + 1);
        }
    }
}
