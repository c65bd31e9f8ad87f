/*
 * Shows a WrapPanel's items as strings in a three-column native GridView through WrapPanelAdapter,
 * and writes the tapped item back to the element's SelectedItem. The adapter is rebuilt whenever
 * the ItemsSource property changes.
 */
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Adapters;
using BatteryStatusXamarin.Droid.Renderers;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Xamarin.Forms;

[assembly:ExportRenderer(typeof(WrapPanel), typeof(WrapPanelRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class WrapPanelRenderer : ViewRenderer<View, GridView>
    {
        private GridView grid;

        private WrapPanel wrapPanel;

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            wrapPanel = Element as WrapPanel;
            if (wrapPanel == null)
            {
                return;
            }

            grid = new GridView(Context);

            grid.ItemClick += OnItemClicked;
            
            grid.SetNumColumns(3);
            // The items are cast to string and copied into an array. A non-string item makes the
            // cast throw, and later edits to the same collection do not appear until ItemsSource
            // is set again.
            grid.Adapter = new WrapPanelAdapter(Context as Android.App.Activity, wrapPanel.ItemsSource.Cast<string>().ToArray(), grid);
            grid.StretchMode = StretchMode.StretchColumnWidth;

            SetNativeControl(grid);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == "ItemsSource")
            {
                grid.Adapter = new WrapPanelAdapter(Context as Android.App.Activity, wrapPanel.ItemsSource.Cast<string>().ToArray(), grid);
            }
        }

        private void OnItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The enumerator is moved Position + 1 times to reach the tapped item, so position 2
            // moves it three times and selects the third item. This works for any IEnumerable,
            // with or without an indexer.
            var enumerator = wrapPanel.ItemsSource.GetEnumerator();
            for (int i = 0; i <= e.Position; i++)
            {
                enumerator.MoveNext();
            }

            wrapPanel.SelectedItem = enumerator.Current;
        }
    }
}
