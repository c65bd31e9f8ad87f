/*
 * Provides the 1x1 home-screen widget: update requests start WidgetUpdateService, and enabling or
 * disabling flips WidgetSmallEnabled, which BatteryStatusReceiver reads before redrawing 1x1
 * widgets.
 */
#region Using Directives

using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Runtime;

using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;

using Shared.Helpers;

#endregion

namespace BatteryStatusXamarin.Droid
{
    [BroadcastReceiver(Label = "@string/widget_small")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/bs_widget_1x1")]
    [Register("batterystatusxamarin.droid.BatteryStatusWidgetSmall")]
    public class BatteryStatusWidgetSmall : AppWidgetProvider
    {
        // appWidgetIds are ignored; every update request just starts the service.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            context.StartService(new Intent(context, typeof(WidgetUpdateService)));
        }

        // Runs when the first 1x1 instance is placed: it is drawn at once, then the flag is set so
        // battery changes keep redrawing it.
        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);
            WidgetHelper.UpdateWidget(context, WidgetLayout.Layout1x1);
            lock (DbConnection.Connection)
            {
                DbHelper.SetSetting(DbConnection.Connection, "WidgetSmallEnabled", true);
            }
        }

        // Runs after the last instance is removed; clearing the flag stops the receiver's 1x1
        // redraws.
        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
            lock (DbConnection.Connection)
            {
                DbHelper.SetSetting(DbConnection.Connection, "WidgetSmallEnabled", false);
            }
        }
    }
}
