/*
 * Represents a bindable shortcut tile. Its icon, extra text, two colours, secondary background
 * width and setting value notify bound views through the MvvmLight base class when they change.
 * Each of those setters returns early on an equal value, so no redundant notifications fire.
 */
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace Shared.Model {
    public class Shortcut : ViewModelBase {
        /// <summary>
        /// Id and Name are plain auto-properties that raise no change notification, so changing
        /// them after binding does not update views.
        /// </summary>
        public SettingShortcut Id { get; set; }
        public string Name { get; set; }

        private string _icon;
        public string Icon {
            get => _icon;
            set {
                if (_icon == value)
                    return;
                _icon = value;
                RaisePropertyChanged();
            }
        }

        private string _extraText;
        public string ExtraText {
            get => _extraText;
            set {
                if (_extraText == value)
                    return;
                _extraText = value;
                RaisePropertyChanged();
            }
        }

        private Color _color;
        public Color Color {
            get => _color;
            set {
                if (_color == value)
                    return;
                _color = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts as Color.Transparent, so the second colour is see-through until set.
        /// </summary>
        private Color _color2 = Color.Transparent;
        public Color Color2 {
            get => _color2;
            set {
                if (_color2 == value)
                    return;
                _color2 = value;
                RaisePropertyChanged();
            }
        }

        private int _bg2Width;
        public int Bg2Width {
            get => _bg2Width;
            set {
                if (_bg2Width == value)
                    return;
                _bg2Width = value;
                RaisePropertyChanged();
            }
        }

        private int _settingValue;
        public int SettingValue {
            get => _settingValue;
            set {
                if (_settingValue == value)
                    return;
                _settingValue = value;
                RaisePropertyChanged();
            }
        }
    }
}
