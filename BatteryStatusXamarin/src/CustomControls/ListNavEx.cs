/*
 * A navigation list view that exposes ItemsSource and SelectedItem as two-way bindable properties.
 * It turns selection changes into an ItemSelected event. When SelectedItem changes, through a
 * binding or in code, the static change callback raises the event with the new
 * NavigationDrawerItem. Changing ItemsSource runs an empty callback and triggers nothing.
 * Xamarin.Forms only calls a propertyChanged callback when the value actually changes, so setting
 * the same item twice raises ItemSelected once.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Command;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.ViewModel;

namespace BatteryStatusXamarin.CustomControls
{
    public class ListNavEx : View 
    {
        #region properties

        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                (ListNavEx o) => o.ItemsSource,
                default(IEnumerable),
                BindingMode.TwoWay,
                propertyChanged: OnItemsSourceChanged);
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set { SetValue(ItemsSourceProperty, value); }
        }




        public static BindableProperty SelectedItemProperty =
           BindableProperty.Create(
               (ListNavEx o) => o.SelectedItem,
               default(NavigationDrawerItem),
               BindingMode.TwoWay,
               propertyChanged: OnSelectedItemChanged);
        public NavigationDrawerItem SelectedItem
        {
            get
            {
                return (NavigationDrawerItem)GetValue(SelectedItemProperty);
            }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion properties

        #region Events

        /// <summary>
        /// The delegate is kept in a private field behind explicit add/remove accessors so the
        /// static OnSelectedItemChanged can check it and invoke it directly.
        /// </summary>
        event EventHandler<EventArgs<NavigationDrawerItem>> _itemSelected;
        public event EventHandler<EventArgs<NavigationDrawerItem>> ItemSelected
        {
            add { _itemSelected += value; }
            remove { _itemSelected -= value; }
        }

        #endregion Events
        #region Notifications

        static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
        }

        static void OnSelectedItemChanged(BindableObject bindable, NavigationDrawerItem oldvalue, NavigationDrawerItem newvalue)
        {
            var element = bindable as ListNavEx;
            // The event fires with the new value even when it is null, for example when the
            // selection is cleared, so handlers must accept a null item.
            if (element._itemSelected != null)
                element._itemSelected(element, new EventArgs<NavigationDrawerItem>(newvalue));
        }

        #endregion Notifications

        #region Method

        #endregion Method
    }
}
