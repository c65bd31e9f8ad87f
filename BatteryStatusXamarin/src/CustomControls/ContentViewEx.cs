/*
 * A ContentView whose bindable ContentBind property pushes each new non-null view into Content.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class ContentViewEx : ContentView
    {
        public ContentViewEx()
        {
        }

        #region ContentBind
        
        public static BindableProperty ContentBindProperty = BindableProperty.Create<ContentViewEx, View>(o => o.ContentBind, null, propertyChanged: OnContentChanged);

        public View ContentBind
        {
            get
            {
                return (View)GetValue(ContentBindProperty);
            }
            set
            {
                SetValue(ContentBindProperty, value);
            }
        }
        /// <summary>
        /// A null new value is ignored, so clearing ContentBind leaves the previous view shown as
        /// Content.
        /// </summary>
        private static void OnContentChanged(BindableObject bindable, View oldvalue, View newvalue)
        {
            ContentViewEx control = bindable as ContentViewEx;
            if (newvalue != null)
            {
                control.Content = newvalue;
            }
        }
        #endregion
    }
}
