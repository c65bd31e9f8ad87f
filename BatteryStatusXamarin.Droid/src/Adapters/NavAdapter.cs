/*
 * Binds an array of navigation drawer items to a ListView, one row per item. Count and the indexer
 * read the array directly, and GetView either reuses a recycled row or inflates the menu item
 * template, then fills in its icon and name.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using BatteryStatusXamarin.Model;
using Shared.Helpers;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;

namespace BatteryStatusXamarin.Droid.Adapters
{
    public class NavAdapter : BaseAdapter<NavigationDrawerItem>
    {
        /// <summary>
        /// The indexer, Count and GetView all read this array, so any position outside its length
        /// throws.
        /// </summary>
        NavigationDrawerItem[] items;
        Activity context;
        ListView list;

        public NavAdapter(Activity context, NavigationDrawerItem[] items, ListView list) : base()
        {
            this.context = context;
            this.items = items;
            this.list = list;
        }

        public override long GetItemId(int position)
        {
            // The id is simply the row position, so it follows the array order rather than the
            // item.
            return position;
        }

        public override NavigationDrawerItem this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Length; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NavigationDrawerItem item = items[position];

            View view = convertView;

            // The list is passed only for layout parameters; with false, the row is not attached
            // here, because the ListView adds it itself.
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.NavigationMenuItemTemplate, list, false);

            // item.Icon is a drawable resource name resolved at run time.
            view.FindViewById<ImageView>(Resource.Id.navigationMenuItemIcon).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, item.Icon));
            // Both the icon and the name are set on every call, because a recycled row would
            // otherwise keep the previous item's values.
            view.FindViewById<TextView>(Resource.Id.navigationMenuItemText).Text = item.Name;

            return view;
        }
    }
}
