/*
 * A View-based check box that exposes Text and IsChecked as two-way bindable properties. IsChecked
 * starts false. Its change callback is registered but has an empty body, so toggling runs no logic
 * of its own.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class CheckBox : View
    {
        #region Properties

        public static BindableProperty TextProperty =
            BindableProperty.Create((CheckBox o) => o.Text, default(string), BindingMode.TwoWay);

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }


        public static BindableProperty IsCheckedProperty =
            BindableProperty.Create((CheckBox o) => o.IsChecked, false, BindingMode.TwoWay, null, OnIsCheckedChanged);

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        #endregion Properties


        #region Notifications

        static void OnIsCheckedChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
        }

        #endregion Notifications
    }
}
