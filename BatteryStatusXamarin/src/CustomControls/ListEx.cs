/*
 * A View exposing a bindable ItemsSource that accepts any enumerable. It declares no item handling
 * or drawing of its own.
 */
using System.Collections;
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class ListEx : View
    {
        public ListEx()
        {

        }

        #region ItemsSource

        /// <summary>
        /// Accepts any IEnumerable, and the default is null.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<ListEx, IEnumerable>(o => o.ItemsSource, null, propertyChanged: OnItemsSourceChanged);

        public IEnumerable ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {

        }



        #endregion

    }
}
