/*
 * A StackLayout that builds one child per item of ItemsSource by creating an instance of the
 * ViewTemplate type and binding it to the item. Changing either property clears the children and
 * rebuilds them only when both are non-null. So the two can be set in either order, and the layout
 * stays empty until both are set. Only replacing ItemsSource triggers a rebuild; adding to the
 * collection in place does not.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class ShortListView : StackLayout
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ShortListView), default(IList), propertyChanged: OnItemsSourceChanged);

        public static BindableProperty ViewTemplateProperty = BindableProperty.Create(nameof(ViewTemplate), typeof(Type), typeof(ShortListView), default(Type), propertyChanged: OnViewTemplateChanged);

        public ShortListView()
            : base()
        {
        }

        #region Event

        public event EventHandler OnSourceItemChanged;

        #endregion

        #region ItemsSource

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }

            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion

        #region ViewTemplate

        public Type ViewTemplate
        {
            get { return (Type)GetValue(ViewTemplateProperty); }

            set { SetValue(ViewTemplateProperty, value); }
        }

        #endregion

        #region ItemsSource

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (ShortListView)bindable;
            var collection = newValue as IEnumerable;

            // Clearing runs before the null checks, so assigning null empties the layout.
            obj.Children.Clear();

            if (collection != null && obj.ViewTemplate != null)
            {
                foreach (var item in collection)
                {
                    // The template type must derive from ContentView and have a public
                    // parameterless constructor; otherwise CreateInstance or the cast throws.
                    ContentView v = (ContentView)Activator.CreateInstance(obj.ViewTemplate);
                    v.BindingContext = item;
                    obj.Children.Add(v);
                }
            }
        }

        #endregion

        #region SourceItem


        /// <summary>
        /// Raises OnSourceItemChanged for subscribers. The layout itself does not rebuild in
        /// response.
        /// </summary>
        public void SourceItemChanged()
        {
            OnSourceItemChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region ViewTemplate

        static void OnViewTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (ShortListView)bindable;
            var viewType = newValue as Type;

            obj.Children.Clear();

            if (obj.ItemsSource != null && viewType != null)
            {
                foreach (var item in obj.ItemsSource)
                {
                    ContentView v = (ContentView)Activator.CreateInstance(viewType);
                    v.BindingContext = item;
                    obj.Children.Add(v);
                }
            }
        }

        #endregion
    }
}
