// Stand-in for Mono.Android's Android.Appwidget: the widget manager of the home screen (DeviceState.Widgets) and the provider base class.
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        internal const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        internal const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        internal const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        internal const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        internal const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        internal const string ActionAppwidgetConfigure = "android.appwidget.action.APPWIDGET_CONFIGURE";

        static readonly AppWidgetManager Instance = new AppWidgetManager();
        AppWidgetManager() { }

        public static AppWidgetManager GetInstance(Context context) => Instance;

        public virtual int[] GetAppWidgetIds(ComponentName provider) => DeviceState.WidgetsOf(provider.ClassName).Select(w => w.Id).ToArray();

        public virtual void UpdateAppWidget(ComponentName provider, RemoteViews views)
        {
            foreach (var widget in DeviceState.WidgetsOf(provider.ClassName)) widget.Update(views);
        }

        public virtual void UpdateAppWidget(int appWidgetId, RemoteViews views) => DeviceState.WidgetById(appWidgetId)?.Update(views);

        public virtual void NotifyAppWidgetViewDataChanged(int[] appWidgetIds, int viewId)
        {
            foreach (var id in appWidgetIds) DeviceState.WidgetById(id)?.DataChanged(viewId);
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public AppWidgetProvider() { }

        public override void OnReceive(Context context, Intent intent)
        {
            var manager = AppWidgetManager.GetInstance(context);
            switch (intent.Action)
            {
                // A missing id array reaches OnUpdate as an empty array, and an options change
                // without id or options reaches OnAppWidgetOptionsChanged with 0 and null, whereas
                // Android's provider skips those callbacks in such cases.
                case AppWidgetManager.ActionAppwidgetUpdate: OnUpdate(context, manager, intent.GetExtra<int[]>("appWidgetIds") ?? new int[0]); break;
                case AppWidgetManager.ActionAppwidgetEnabled: OnEnabled(context); break;
                case AppWidgetManager.ActionAppwidgetDisabled: OnDisabled(context); break;
                case AppWidgetManager.ActionAppwidgetDeleted: OnDeleted(context, new[] { intent.GetIntExtra("appWidgetId", 0) }); break;
                case AppWidgetManager.ActionAppwidgetOptionsChanged:
                    OnAppWidgetOptionsChanged(context, manager, intent.GetIntExtra("appWidgetId", 0), intent.GetExtra<Bundle>("appWidgetOptions")); break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
        public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
    }
}
