/*
 * Renders a ListNavEx as a native ListView of NavigationDrawerItem rows through a NavAdapter, and
 * the renderer is also the list's item-click listener. A tap is mapped back to the matching item
 * in the element's ItemsSource and written to SelectedItem, so selection flows from the native
 * list to the Forms element.
 */
using System;
using System.Linq;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Adapters;
using BatteryStatusXamarin.Model;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ListNavEx), typeof(BatteryStatusXamarin.Droid.Renderers.ListNavExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class ListNavExRenderer:ViewRenderer, AdapterView.IOnItemClickListener
	{
		Android.Widget.ListView list;
		ListNavEx listex;
		public ListNavExRenderer()
		{
		}

		#region IOnItemClickListener implementation

		protected override void OnElementChanged (ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged (e);
			listex = e.NewElement as ListNavEx;
			if (listex == null)
				return;

			list = new Android.Widget.ListView (Context);
			// Registering the renderer as the listener sends every row tap to OnItemClick below.
			list.OnItemClickListener = this;

			// Items are copied to an array; later changes show only when ItemsSource itself is
			// replaced.
			var navAdapter = new NavAdapter (Context as Android.App.Activity, listex.ItemsSource.Cast<NavigationDrawerItem> ().ToArray (), list);
			list.Adapter = navAdapter;

			SetNativeControl (list);
		}

		protected override void OnElementPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			if (e.PropertyName == "ItemsSource") {
				var navAdapter = new NavAdapter (Context as Android.App.Activity, listex.ItemsSource.Cast<NavigationDrawerItem> ().ToArray (), list);
				list.Adapter = navAdapter;
			}
		}

		public override bool OnTouchEvent (Android.Views.MotionEvent e)
		{
			return base.OnTouchEvent (e);
		}

		public void OnItemClick (AdapterView parent, Android.Views.View view, int position, long id)
		{
			// Walks the enumerable to the clicked position, so the click index must match the
			// order in the adapter array.
			var enumer = listex.ItemsSource.GetEnumerator ();
			// For position 2, the loop calls MoveNext three times and ends on the third item,
			// which is at index 2.
			for (int i = 0; i <= position; i++) {
				enumer.MoveNext ();
			}
			// The as cast gives null for an item that isn't a NavigationDrawerItem, and
			// SelectedItem is then set to null.
			listex.SelectedItem = enumer.Current as NavigationDrawerItem;
		}

		#endregion
			
	}
}
