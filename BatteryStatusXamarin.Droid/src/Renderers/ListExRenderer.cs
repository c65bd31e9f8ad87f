/*
 * Renders a ListEx as a native Android ListView whose rows come from a LogAdapter over LogItem
 * objects. OnElementChanged stores the element in listex and the view in list.
 * OnElementPropertyChanged later reads both fields, so it relies on OnElementChanged having
 * already run with a ListEx.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Widget;
using BatteryStatusXamarin.Droid.Adapters;
using System.Linq;
using System.Collections;
using Android.Runtime;
using BatteryStatusXamarin.CustomControls;
using Shared.Model;

[assembly: ExportRenderer(typeof(ListEx), typeof(BatteryStatusXamarin.Droid.Renderers.ListExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class ListExRenderer:ViewRenderer
	{
		Android.Widget.ListView list;
		ListEx listex;
		public ListExRenderer ()
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged (e);
			listex = e.NewElement as ListEx;
			if (listex == null)
				return;

			list = new Android.Widget.ListView (Context);

			// A divider height of zero removes the separator lines between rows.
			list.DividerHeight = 0;

			// A list not yet bound shows no rows until its ItemsSource is set.
			var logAdapter = new LogAdapter (Context as Android.App.Activity, listex.ItemsSource == null ? new LogItem[]{ } : ((IEnumerable)listex.ItemsSource).Cast<LogItem> ().ToArray (), list);
			list.Adapter = logAdapter;

			SetNativeControl (list);
		}

		protected override void OnElementPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			// The property name is compared as a plain string, so only ItemsSource changes trigger
			// a rebuild. Every item must be a LogItem, or the Cast throws when ToArray runs.
			if (e.PropertyName == "ItemsSource") {
				// A whole new adapter is built on each ItemsSource change, since the adapter holds
				// a fixed array.
				var items = listex.ItemsSource == null ? new LogItem[]{ } : ((IEnumerable)listex.ItemsSource).Cast<LogItem> ().ToArray ();
				var adapter = new LogAdapter (this.Context as Android.App.Activity, items, list);
				list.Adapter = adapter;

			}
		}
	}
}
