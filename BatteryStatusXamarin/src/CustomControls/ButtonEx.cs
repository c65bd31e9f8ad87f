/*
 * A Button with its own bindable TextBind and Padding properties. Setting TextBind copies the new
 * string into the button's Text. The new Padding property replaces the base Button's Padding and
 * defaults to zero thickness.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class ButtonEx : Button
    {
        public ButtonEx()
        {
        }

        #region TextBind
        public static BindableProperty TextBindProperty = BindableProperty.Create<ButtonEx, string>(o => o.TextBind, null, propertyChanged: OnTextChanged);

        public string TextBind
        {
            get
            {
                return (string)GetValue(TextBindProperty);
            }
            set
            {
                SetValue(TextBindProperty, value);
            }
        }
        /// <summary>
        /// Runs after TextBind changes and copies the new value into Text, so binding TextBind
        /// drives Text. Setting Text directly leaves TextBind unchanged.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, string oldvalue, string newvalue)
        {
            (bindable as ButtonEx).Text = newvalue;
        }
        #endregion

        #region Padding

        public static BindableProperty PaddingProperty = BindableProperty.Create<ButtonEx, Thickness>(o => o.Padding, new Thickness(0), propertyChanged: OnPaddingChanged);

        /// <summary>
        /// Declared with new, so code typed as ButtonEx uses this bindable property, while code
        /// typed as Button reaches the base Padding.
        /// </summary>
        public new Thickness Padding
        {
            get
            {
                return (Thickness)GetValue(PaddingProperty);
            }
            set
            {
                SetValue(PaddingProperty, value);
            }
        }
        private static void OnPaddingChanged(BindableObject bindable, Thickness oldvalue, Thickness newvalue)
        {
            (bindable as ButtonEx).Padding = newvalue;
        }
        #endregion
    }
}
