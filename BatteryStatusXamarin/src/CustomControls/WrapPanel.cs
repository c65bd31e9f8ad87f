/*
 * A wrap panel that exposes ItemsSource and an untyped SelectedItem as two-way bindable
 * properties. It reports selection through an ItemSelected event carrying the new item as object.
 * The static SelectedItem callback casts the bindable back to WrapPanel and invokes the private
 * event delegate. The ItemsSource callback has an empty body, so replacing the source raises
 * nothing. Xamarin.Forms calls the callback only on a real value change, so reselecting the same
 * object does not fire the event again.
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
    public class WrapPanel : View
    {
        #region properties

        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                (WrapPanel o) => o.ItemsSource,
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
               (WrapPanel o) => o.SelectedItem,
               default(object),
               BindingMode.TwoWay,
               propertyChanged: OnSelectedItemChanged);
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion properties

        #region Events

        /// <summary>
        /// The event is backed by this private field so the static change callback can test for
        /// subscribers and invoke them.
        /// </summary>
        event EventHandler<EventArgs<object>> _itemSelected;
        public event EventHandler<EventArgs<object>> ItemSelected
        {
            add { _itemSelected += value; }
            remove { _itemSelected -= value; }
        }

        #endregion Events
        #region Notifications

        static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var element = bindable as WrapPanel;
            // Handlers receive the new value as is, including null when the selection is cleared.
            if (element._itemSelected != null)
                element._itemSelected(element, new EventArgs<object>(newvalue));

        }

        #endregion Notifications

        #region Method

        #endregion Method
    }
}
