/*
 * Holds the widget's settings for data binding. LoadSettings reads three stored values, each with
 * a default: the background color as a hex string, the background opacity and the fill color
 * index. It assigns them through the property setters. Each setter ignores an unchanged value;
 * otherwise it writes the value back with DbHelper.SetSetting and raises PropertyChanged.
 * Selecting a color item also sets BackgroundColor from the hex string, and two lazily created
 * commands show or hide the color picker.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace BatteryStatusXamarin.ViewModel
{
    public class SettingsWidgetViewModel : ViewModelBase
    {
        private RelayCommand _changeBackgroundColorCmd;
        private RelayCommand _hideColorPicker;
        private Color _backgroundColor;
        private string _backgroundColorSelectedItem;
        private int _backgroundOpacity;
        private int _fillColorSelectedIndex;
        private bool _colorPickerIsVisible;

        public SettingsWidgetViewModel()
        {
            // Runs in the constructor, so views see the stored values as soon as they bind.
            LoadSettings();
        }

        public void LoadSettings()
        {
            // The backing string starts as null, so this assignment always passes the equality
            // check: the loaded value is written back through SetSetting and BackgroundColor is
            // set from it, e.g. from "#f44336" when nothing is stored.
            BackgroundColorSelectedItem = Shared.Helpers.DbHelper.GetSetting("WidgetBackgroundColor", "#f44336");
            // The int fields start at 0, so a stored 0 equals the current value: nothing is
            // written back and no change is raised.
            BackgroundOpacity = Shared.Helpers.DbHelper.GetSetting("WidgetBackgroundOpacity", 0);
            FillColorSelectedIndex = Shared.Helpers.DbHelper.GetSetting("WidgetFillColor", 0);
        }

        public RelayCommand ChangeBackgroundColorCmd
        {
            get
            {
                // Created on first access and reused after that, so bindings always get the same
                // instance.
                return _changeBackgroundColorCmd
                       ?? (_changeBackgroundColorCmd = new RelayCommand(
                           () => { ColorPickerIsVisible = true; })
                       );
            }
        }

        public RelayCommand HideColorPicker
        {
            get { return _hideColorPicker ?? (_hideColorPicker = new RelayCommand(() => { ColorPickerIsVisible = false; })); }
        }

        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                if (_backgroundColor == value)
                {
                    return;
                }

                _backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        public string BackgroundColorSelectedItem
        {
            get
            {
                return _backgroundColorSelectedItem;
            }
            set
            {
                // The picker is hidden before the equality check, so choosing the already selected
                // item still closes it.
                ColorPickerIsVisible = false;

                if (_backgroundColorSelectedItem == value)
                {
                    return;
                }

                Shared.Helpers.DbHelper.SetSetting("WidgetBackgroundColor", value);

                // BackgroundColor raises its own notification before this property's notification
                // is raised.
                BackgroundColor = Color.FromHex(value);

                _backgroundColorSelectedItem = value;
                RaisePropertyChanged("BackgroundColorSelectedItem");
            }
        }

        public int BackgroundOpacity
        {
            get
            {
                return _backgroundOpacity;
            }
            set
            {
                if (_backgroundOpacity == value)
                {
                    return;
                }

                // The value is stored as given; this setter enforces no range.
                Shared.Helpers.DbHelper.SetSetting("WidgetBackgroundOpacity", value);

                _backgroundOpacity = value;
                RaisePropertyChanged("BackgroundOpacity");
            }
        }

        public int FillColorSelectedIndex
        {
            get
            {
                return _fillColorSelectedIndex;
            }
            set
            {
                if (_fillColorSelectedIndex == value)
                {
                    return;
                }

                // Only the index is stored, not a color.
                Shared.Helpers.DbHelper.SetSetting("WidgetFillColor", value);

                _fillColorSelectedIndex = value;
                RaisePropertyChanged("FillColorSelectedIndex");
            }
        }

        public bool ColorPickerIsVisible
        {
            get
            {
                return _colorPickerIsVisible;
            }
            set
            {
                // Repeated show or hide commands raise no extra notifications.
                if (_colorPickerIsVisible == value)
                {
                    return;
                }

                _colorPickerIsVisible = value;
                RaisePropertyChanged("ColorPickerIsVisible");
            }
        }
    }
}
