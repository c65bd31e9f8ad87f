/*
 * A Picker that adds bindable ItemsSource and SelectedItem on top of the string-based Items list
 * and SelectedIndex. Setting ItemsSource replaces Items with the ToString form of each element.
 * When SelectedIndex changes, its handler writes the matching string into SelectedItem. Setting
 * SelectedItem looks up its string in Items and moves SelectedIndex there. Because the lookup
 * searches Items, the items must be present before SelectedItem is set. The colour, font size and
 * alignment properties only carry values with defaults.
 */
using System;
using System.Collections;

using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class PickerEx : Picker
    {
        #region ItemsSource
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<PickerEx, IEnumerable>(o => o.ItemsSource, null, propertyChanged: OnItemsSourceChanged);

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }
        /// <summary>
        /// Appends the new strings first, then removes the old count from the front. Example: with
        /// 3 old items and 2 new ones the list grows to 5, and three RemoveAt(0) calls drop the old
        /// entries, leaving the 2 new ones. A null new value leaves Items as they were.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            PickerEx control = bindable as PickerEx;
            if (newvalue != null)
            {
                int itemsCount = control.Items.Count;
                foreach (var item in newvalue)
                {
                    control.Items.Add(item.ToString());
                }
                // Counts itemsCount down to zero instead of advancing i, so exactly the original
                // number of entries is removed.
                for (int i = 0; i < itemsCount; itemsCount--)
                {
                    control.Items.RemoveAt(0);
                }
            }
        }
        #endregion

        #region SelectedItem
        public static BindableProperty SelectedItemProperty = BindableProperty.Create<PickerEx, object>(o => o.SelectedItem, null, propertyChanged: OnSelectedItemChanged);

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        public PickerEx()
            : base()
        {
            // Subscribed in the constructor so that every index change, whether from the user or
            // from code, is reflected in SelectedItem.
            this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
        }

        /// <summary>
        /// An index of -1 (nothing selected) or one past the end clears SelectedItem. Otherwise
        /// SelectedItem becomes the string at that index, not the original ItemsSource element.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (this.SelectedIndex < 0 || this.SelectedIndex > this.Items.Count - 1)
            {
                this.SelectedItem = null;
            }
            else
            {
                this.SelectedItem = Items[this.SelectedIndex];
            }
        }

        /// <summary>
        /// Matches by ToString, so an item absent from Items gives IndexOf -1 and clears the
        /// selected index. A null new value leaves SelectedIndex unchanged.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            PickerEx control = bindable as PickerEx;

            if (newvalue != null)
            {
                control.SelectedIndex = control.Items.IndexOf(newvalue.ToString());
            }

        }

        #endregion

        #region SelectedItemColor
        /// <summary>
        /// Defaults to white. The picker stores this value but does not apply it itself, as with
        /// the font size (default 20) and alignment (default Start) below.
        /// </summary>
        public static BindableProperty SelectedItemColorProperty = BindableProperty.Create<PickerEx, Color>(o => o.SelectedItemColor, Color.FromHex("#ffffff"));

        public Color SelectedItemColor
        {
            get
            {
                return (Color)GetValue(SelectedItemColorProperty);
            }
            set
            {
                SetValue(SelectedItemColorProperty, value);
            }
        }
        #endregion

        #region SelectedItemFontSize
        public static BindableProperty SelectedItemFontSizeProperty = BindableProperty.Create<PickerEx, float>(o => o.SelectedItemFontSize, 20);

        public float SelectedItemFontSize
        {
            get
            {
                return (float)GetValue(SelectedItemFontSizeProperty);
            }
            set
            {
                SetValue(SelectedItemFontSizeProperty, value);
            }
        }
        #endregion

        #region HorizontalContentAlign

        public static BindableProperty HorizontalContentAlignProperty = BindableProperty.Create<PickerEx, LayoutOptions>(o => o.HorizontalContentAlign, LayoutOptions.Start);

        public LayoutOptions HorizontalContentAlign
        {
            get
            {
                return (LayoutOptions)GetValue(HorizontalContentAlignProperty);
            }
            set
            {
                SetValue(HorizontalContentAlignProperty, value);
            }
        }
        #endregion
    }
}
