/*
 * Handles the system broadcasts for the shortcuts home-screen widget and keeps each instance's
 * layout matched to its width. A per-widget text file ShortcutWidgetSize{id} stores the last
 * reported minimum width. Widths under 110 get the one-column layout and anything else gets the
 * multi-column grid, both built by SettingsShortcutsWidgetConfigurationActivity. Taps on a
 * shortcut come back here as the shortcut_clicked broadcast and are handed to ShortcutsHelper.
 * Enabling, disabling and deleting instances keep the WidgetShortcutsEnabled database setting in
 * step with whether any instance exists, and deletion removes the per-widget files.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using static Android.Widget.AdapterView;
using Android.Views;
using Interop = Java.Interop;
using Android.Net;
using Xamarin.PlatformConfiguration.AndroidSpecific;
using System.Linq;
using Shared.Model;
using Android.Appwidget;
using static Android.Resource;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using Shared.Helpers;
using System.CodeDom.Compiler;

namespace BatteryStatusXamarin.Droid
{
    [BroadcastReceiver(Label = "@string/widget_shortcuts")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/shortcuts_widget")]
    [Register("batterystatusxamarin.droid.BatteryStatusWidgetShortcuts")]
    public class BatteryStatusWidgetShortcuts : AppWidgetProvider
    {
        // Must stay equal to the action used by the pending intent template in
        // SettingsShortcutsWidgetConfigurationActivity, or taps never reach the branch in
        // OnReceive.
        const string shortcut_clicked = "shortcut_clicked";

        // Обновляет фиджета состояние
        public async override void OnUpdate(Android.Content.Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // Выбор макета для размещения
            FileOperations fo = new FileOperations();
            foreach (var id in appWidgetIds)
            {
                // A missing or unparsable size file leaves size at 0, which gives the one-column
                // layout. That is also the state right after configuration, because configuration
                // writes 0.
                var shortcurWidgetSize = await fo.LoadText($"ShortcutWidgetSize{id}");
                var size = 0;
                int.TryParse(shortcurWidgetSize, out size);
                if (size < 110) SettingsShortcutsWidgetConfigurationActivity.InitWidgetOneColumn(context, id);
                else SettingsShortcutsWidgetConfigurationActivity.InitWidget(context, id);
            }

            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        // Runs when the host resizes the widget, and is also called directly from HandleTouchWiz.
        // The new minimum width chooses the layout and is saved, so later OnUpdate and OnEnabled
        // calls rebuild the same layout.
        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            var minWidth = newOptions.GetInt("appWidgetMinWidth", 0);
            if(minWidth < 110) SettingsShortcutsWidgetConfigurationActivity.InitWidgetOneColumn(context, appWidgetId);
            else SettingsShortcutsWidgetConfigurationActivity.InitWidget(context, appWidgetId);

            FileOperations fo = new FileOperations();
            fo.SaveText($"ShortcutWidgetSize{appWidgetId}", minWidth.ToString());

            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Broadcasts without an action return before base.OnReceive, so they never reach the
            // standard update dispatch.
            if (intent?.Action == null) return;

            // This resize broadcast reports the size in grid cells instead of through
            // OnAppWidgetOptionsChanged, so it is translated here.
            if (intent.Action.Equals("com.sec.android.widgetapp.APPWIDGET_RESIZE") && Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                HandleTouchWiz(context, intent);
            }

            else if (intent.Action.Equals(shortcut_clicked))
            {
                // The extra must hold the name of a SettingShortcut member, because Enum.Parse
                // throws for any other string.
                var shortcutItem = intent.Extras.GetString("shortcutitem");
                ShortcutsHelper.ShortcutInvoke(context, (SettingShortcut)System.Enum.Parse(typeof(SettingShortcut), shortcutItem));
            }
            base.OnReceive(context, intent);
        }

        private void HandleTouchWiz(Context context, Intent intent)
        {
            var appWidgetManager = AppWidgetManager.GetInstance(context);
            var widgetId = intent.GetIntExtra("widgetId", 0);
            var widgetSpanX = intent.GetIntExtra("widgetspanx", 0);
            var widgetSpanY = intent.GetIntExtra("widgetspany", 0);
            // A zero from any of the three extras counts as absent, and the broadcast is then
            // ignored.
            if (widgetId > 0 && widgetSpanX > 0 && widgetSpanY > 0)
            {
                var options = new Bundle();
                // Cells are converted with fixed per-cell factors. For example, a span of 2 gives
                // a minimum width of 176 and the grid layout, while a span of 1 gives 88 and the
                // one-column layout.
                options.PutInt("appWidgetMinWidth", widgetSpanX * 88);
                options.PutInt("appWidgetMaxHeight", widgetSpanY * 107);
                options.PutInt("appWidgetMaxWidth", widgetSpanX * 143);
                options.PutInt("appWidgetMinHeight", widgetSpanY * 64);
                OnAppWidgetOptionsChanged(context, appWidgetManager, widgetId, options);
            }
        }
        
        /// <summary>
        /// Событие при активации виджета
        /// </summary>
        /// <param name="context">Контекст, из которого запущен обработчик</param>
        public async override void OnEnabled(Context context)
        {
            base.OnEnabled(context);

            // OnEnabled receives no ids, so every current instance of this provider is looked up
            // by its registered class name.
            var widgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(new Android.Content.ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetShortcuts"));

            // Выбор макета для размещения
            FileOperations fo = new FileOperations();
            foreach (var id in widgetIds)
            {
                var shortcurWidgetSize = await fo.LoadText($"ShortcutWidgetSize{id}");
                var size = 0;
                int.TryParse(shortcurWidgetSize, out size);
                if (size < 110) SettingsShortcutsWidgetConfigurationActivity.InitWidgetOneColumn(context, id);
                else SettingsShortcutsWidgetConfigurationActivity.InitWidget(context, id);
            }

            // Locking the shared connection object serializes this write with any other code that
            // locks the same object.
            lock (DbConnection.Connection)
            {
                DbHelper.SetSetting(DbConnection.Connection, "WidgetShortcutsEnabled", true);
            }
        }

        private void UpdateWidgetLayout(Context context, Intent intent, int widgetId)
        {
            // Unlike the other layout choices, this one picks the layout from a span of exactly
            // one cell, not from a saved width.
            if (intent.GetIntExtra("widgetspanx", 0) == 1)
            {
                SettingsShortcutsWidgetConfigurationActivity.InitWidgetOneColumn(context, widgetId);
            }
            else
            {
                SettingsShortcutsWidgetConfigurationActivity.InitWidget(context, widgetId);
            }
        }

        public override void OnDisabled(Context context)
        {
            // When the last widget instance has been deleted this is called
            // Clean up any global resources being used by the widget here
            base.OnDisabled(context);

            lock (DbConnection.Connection)
            {
                // Writes false regardless of what OnDeleted stored before it.
                DbHelper.SetSetting(DbConnection.Connection, "WidgetShortcutsEnabled", false);
            }
        }

        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            // When instances of the widget are removed from the home screen this code is executed for each of their Ids
            var fo = new FileOperations();
            // The flag stays set while other instances remain on the home screen.
            var remaining = AppWidgetManager.GetInstance(context).GetAppWidgetIds(new Android.Content.ComponentName(context, "batterystatusxamarin.droid.BatteryStatusWidgetShortcuts"));
            lock (DbConnection.Connection)
            {
                DbHelper.SetSetting(DbConnection.Connection, "WidgetShortcutsEnabled", remaining.Length > 0);
            }
            // Each removed id loses its three files: the chosen shortcut ids, the saved width and
            // the labels flag written by the configuration activity.
            for (var i = 0; i < appWidgetIds.Length; i++)
            {
                fo.DeleteFile($"ShortcutWidgetItems{appWidgetIds[i]}");
                fo.DeleteFile($"ShortcutWidgetSize{appWidgetIds[i]}");
                fo.DeleteFile($"ShortcutWidgetLabels{appWidgetIds[i]}");
            }
            base.OnDeleted(context, appWidgetIds);
        }
    }
}
