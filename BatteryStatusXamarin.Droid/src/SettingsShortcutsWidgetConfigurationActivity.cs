/*
 * Configuration screen shown when a shortcuts widget is placed. The user moves shortcuts between
 * two grids, and the chosen ones are stored per widget and used to build its RemoteViews. The
 * bottom grid starts with every shortcut from ShortcutsHelper and the top grid starts empty.
 * Tapping an item moves it to the end of the other grid, and each list is kept in the same order
 * as its grid's child views. OK saves the chosen ids, a size of 0 and the labels choice to files,
 * builds the one-column layout and returns the widget id. The widget provider also calls
 * InitWidget and InitWidgetOneColumn whenever the width class changes.
 */
using System;

using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.PlatformConfiguration.AndroidSpecific;
using System.Collections.Generic;
using System.Linq;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using Shared.Model;
using Shared.Resources;
using Android.Support.V4.Content;

namespace BatteryStatusXamarin.Droid
{

    [Activity]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    public class SettingsShortcutsWidgetConfigurationActivity : Activity
    {

        const string shortcut_clicked = "shortcut_clicked";

        // Stays 0 when the launching intent has no appWidgetId, and the screen then closes at the
        // end of OnCreate.
        int _widgetId;
        // Chosen shortcuts in the order they were tapped, which is also the order that gets saved.
        private List<Shortcut> _topList;
        // Each list mirrors its grid: index i in the list is child view i in the grid.
        // ShortcutItem_Click relies on this when it removes both at the same index.
        private List<Shortcut> _bottomList;
        private GridLayout _top_grid;
        private GridLayout _bottom_grid;
        // Pixel width applied to every item. InitList computes it once, before any item is added.
        private int _itemWidth;

        private CheckBox _labelsCheckbox;

        public SettingsShortcutsWidgetConfigurationActivity()
        {
            _topList = new List<Shortcut>();
            _bottomList = ShortcutsHelper.CreateShortcuts(this, true);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set the result to CANCELED.  This will cause the widget host to cancel
            // out of the widget placement if they press the back button.
            SetResult(Result.Canceled);

            SetContentView(Resource.Layout.SettingsShortcutsWidgetConfigurationLayout);

            FindViewById<TextView>(Resource.Id.widget_settings_titile).Text = AppResources.ChooseShortcutsText1;
            FindViewById<TextView>(Resource.Id.widget_settings_select_three_shortcuts).Text = AppResources.ChooseShortcutsText2;
            FindViewById<TextView>(Resource.Id.widget_settings_titile1).Text = AppResources.ChooseShortcutsText3;
            _labelsCheckbox = FindViewById<CheckBox>(Resource.Id.widget_settings_titile1_checkbox);
            _labelsCheckbox.Text = AppResources.ChooseShortcutsLabelsCheckbox;
            FindViewById<TextView>(Resource.Id.widget_settings_ok).Text = AppResources.Ok;
            _top_grid = (GridLayout)FindViewById(Resource.Id.widget_settings_shortcuts_grid_top);
            _bottom_grid = (GridLayout)FindViewById(Resource.Id.widget_settings_shortcuts_grid_bottom);
            // Must run after both grids are found, since it sets their column counts and fills the
            // bottom one.
            InitList();

            FindViewById(Resource.Id.widget_settings_ok).Click += SettingsShortcutsWidgetConfigurationActivity_Click;

            var extras = Intent.Extras;
            if (extras != null)
            {
                _widgetId = extras.GetInt("appWidgetId", 0);
            }
            // Without a widget id there is nothing to configure, and the result stays Canceled.
            if (_widgetId == 0)
            {
                Finish();
            }
        }

        private void InitList()
        {
            // The grid fits as many 50 dp items with 12 dp gaps as the screen allows after 36 dp
            // of padding, capped at the number of shortcuts. For a 360 dp screen, width is 324 and
            // 324 / 62 gives 5 columns. Each item is then 324 / 5 - 12 = 52 dp in integer
            // arithmetic, or 104 px at density 2.
            var display = new Services.Display();
            var widthDp = display.WidthDp;
            var gap = 12;
            var itemWithGap = 50 + gap;
            var width = widthDp - 24 - 12;
            var columnCount = width / itemWithGap;
            if (columnCount > _bottomList.Count) columnCount = _bottomList.Count;
            _top_grid.ColumnCount = columnCount;
            _bottom_grid.ColumnCount = columnCount;
            _itemWidth = (int)((width / columnCount - gap) * display.Density);

            foreach (var bottomItem in _bottomList)
            {
                AddItem(_bottom_grid, bottomItem.Icon, bottomItem.Name, bottomItem.Id);
            }
        }

        // Starts with an empty handler so it can be passed to the dialog button without a null
        // check.
        public event EventHandler<DialogClickEventArgs> Click = (a, b) => { };

        void AddItem(GridLayout grid, string icon, string name, SettingShortcut id)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.ShortcutItemTemplate, grid, false);

            // The icon file name minus ".png" is looked up as a drawable resource of this package.
            var imageId = Resources.GetIdentifier(icon.Replace(".png", ""), "drawable", PackageName);

            var drawable = ContextCompat.GetDrawable(this, imageId);
            view.FindViewById<ImageView>(Resource.Id.imageView_icon).SetImageDrawable(drawable);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = name;
            view.FindViewById<LinearLayout>(Resource.Id.ContainerLayout).Click += ShortcutItem_Click;
            // The enum name stored in Tag is how the click handler finds the shortcut again.
            view.FindViewById<LinearLayout>(Resource.Id.ContainerLayout).Tag = id.ToString();
            view.FindViewById<LinearLayout>(Resource.Id.ContainerLayout).LayoutParameters.Width = _itemWidth;

            grid.AddView(view);
        }

        private void ShortcutItem_Click(object sender, EventArgs e)
        {
            var ll = sender as LinearLayout;
            // The bottom list is searched first, and a match there moves the item up. Otherwise
            // the top list is searched and a match there moves the item down. A tag found in
            // neither list changes nothing.
            var item = _bottomList.FirstOrDefault(x => x.Id.ToString() == ll.Tag.ToString());
            if (item != null)
            {
                _topList.Add(item);
                AddItem(_top_grid, item.Icon, item.Name, item.Id);

                // The index is taken before removal and used for both the list and the grid, which
                // is correct only because both were filled in the same order.
                int index = _bottomList.IndexOf(item);

                _bottomList.RemoveAt(index);
                _bottom_grid.RemoveViewAt(index);
            }
            else
            {
                item = _topList.FirstOrDefault(x => x.Id.ToString() == ll.Tag.ToString());
                if (item != null)
                {
                    _bottomList.Add(item);
                    AddItem(_bottom_grid, item.Icon, item.Name, item.Id);


                    int index = _topList.IndexOf(item);

                    _topList.RemoveAt(index);
                    _top_grid.RemoveViewAt(index);
                }
            }
        }

        private void SaveWidgetSettings()
        {
            var ids = new List<int>();
            foreach (var shortcut in _topList)
            {
                ids.Add((int) shortcut.Id);
            }

            FileOperations  fo = new FileOperations();
            // For example, choosing shortcuts whose enum values are 3 and 1, in that order, stores
            // "3,1".
            fo.SaveText($"ShortcutWidgetItems{_widgetId}", string.Join(",", ids));
            // A size of 0 makes the provider pick the one-column layout until a resize reports a
            // real width. This matches the layout built when OK is pressed.
            fo.SaveText($"ShortcutWidgetSize{_widgetId}", 0.ToString());
            fo.SaveText($"ShortcutWidgetLabels{_widgetId}", _labelsCheckbox.Checked ? "1" : "0");

        }

        private void SettingsShortcutsWidgetConfigurationActivity_Click(object sender, EventArgs e)
        {
            // With nothing chosen, a message is shown and the screen stays open with the Canceled
            // result still set.
            if (_topList.Count == 0)
            {
                new AlertDialog.Builder(this)
                    .SetMessage(AppResources.ChooseShortcuts)
                    .SetPositiveButton(AppResources.Ok, Click)
                    .Show();
                return;
            }

            SaveWidgetSettings();

            InitWidgetOneColumn(this, _widgetId);

            // Make sure we pass back the original appWidgetId
            var resultValue = new Intent();
            resultValue.PutExtra("appWidgetId", _widgetId);
            // Returning Ok together with the same widget id is what completes the placement for
            // the widget host.
            SetResult(Result.Ok, resultValue);
            Finish();
        }

        // Builds the multi-column layout. ShortcutsWidgetService supplies the grid's items for
        // this widget id, the empty view shows while there are none, and taps go through one
        // shared broadcast template. InitWidgetOneColumn does the same with the one-column layout
        // and its own view ids.
        public static void InitWidget(Context context, int widgetId)
        {
            var appWidgetManager = AppWidgetManager.GetInstance(context);
            // Note that we pass the packagename here and not a context. 
            var views = new RemoteViews(context.PackageName, Resource.Layout.widget_shortcuts_template_grid_view_info);
            var svcIntent = new Intent(context, typeof(ShortcutsWidgetService));
            svcIntent.PutExtra("appWidgetId", widgetId);
            // Intent matching ignores extras, so turning the intent into its own data URI makes
            // intents for different widget ids compare as different, and each widget gets its own
            // adapter.
            svcIntent.SetData(Android.Net.Uri.Parse(svcIntent.ToUri(Android.Content.IntentUriType.Scheme)));

            views.SetRemoteAdapter(Resource.Id.widgetshortcuts_gridView, svcIntent);
            views.SetEmptyView(Resource.Id.widgetshortcuts_gridView, Resource.Id.widgetshortcuts_empty_view);
            views.SetPendingIntentTemplate(Resource.Id.widgetshortcuts_gridView, GetPendingSelfIntent(context, shortcut_clicked));
            appWidgetManager.UpdateAppWidget(widgetId, views);

        }

        public static void InitWidgetOneColumn(Context context, int widgetId)
        {
            var appWidgetManager = AppWidgetManager.GetInstance(context);
            // Note that we pass the packagename here and not a context. 
            var views = new RemoteViews(context.PackageName, Resource.Layout.widget_shortcuts_template_grid_view_info_one_column);
            var svcIntent = new Intent(context, typeof(ShortcutsWidgetService));
            svcIntent.PutExtra("appWidgetId", widgetId);
            svcIntent.SetData(Android.Net.Uri.Parse(svcIntent.ToUri(Android.Content.IntentUriType.Scheme)));

            views.SetRemoteAdapter(Resource.Id.widgetshortcuts_gridView_one_column, svcIntent);
            views.SetEmptyView(Resource.Id.widgetshortcuts_gridView_one_column, Resource.Id.widgetshortcuts_empty_view_one_column);
            views.SetPendingIntentTemplate(Resource.Id.widgetshortcuts_gridView_one_column, GetPendingSelfIntent(context, shortcut_clicked));
            appWidgetManager.UpdateAppWidget(widgetId, views);

        }

        // Request code 0 with UpdateCurrent gives every widget the same broadcast to
        // BatteryStatusWidgetShortcuts. The "shortcutitem" extra that OnReceive reads is not set
        // here, so it has to come from each clicked item's fill-in intent.
        protected static PendingIntent GetPendingSelfIntent(Context context, string action)
        {
            var intent = new Intent(context, typeof(BatteryStatusWidgetShortcuts));
            intent.SetAction(action);
            return PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
