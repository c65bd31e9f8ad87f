/*
 * Binds an array of LogItem records to a ListView, one row per record, by inflating
 * LogItemTemplate and filling it from the record. Count, the indexer and GetItemId all read the
 * same array, and an item's id is just its position, so the array is expected to keep its order
 * while the list shows it. LogConverters supplies the colors, bar width, time-left text and icon
 * names. A stored setting chooses the temperature scale.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Shared.Helpers;
using System;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.Droid.Helpers;
using Shared.Model;
using Shared.Resources;
using BatteryStatusXamarin.Converters;
using Xamarin.Forms.Platform.Android;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using Activity = Android.App.Activity;

namespace BatteryStatusXamarin.Droid.Adapters
{
    /// <summary>
    /// Адаптер для журнала
    /// </summary>
    public class LogAdapter : BaseAdapter<LogItem>
    {
        /// <summary>
        /// Held by reference as given. Count and GetView index it directly, so every requested
        /// position must be below items.Length.
        /// </summary>
        LogItem[] items;
        /// <summary>
        /// Supplies the LayoutInflater for new rows and the Resources used to look up the status
        /// icons.
        /// </summary>
        Activity context;
        /// <summary>
        /// Passed to Inflate as the parent so the template's layout parameters resolve against the
        /// list, without attaching the row to it.
        /// </summary>
        ListView list;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="items">Элементы списка</param>
        public LogAdapter(Activity context, LogItem[] items, ListView list) : base()
        {
            this.context = context;
            this.items = items;
            this.list = list;
        }

        /// <summary>
        /// Получить индекс элемента
        /// </summary>
        /// <param name="position">Позиция</param>
        /// <returns>Индекс</returns>
        public override long GetItemId(int position)
        {
            // Ids equal positions, so an id stays tied to an item only while the array keeps its
            // order.
            return position;
        }

        /// <summary>
        /// Получить элемент списка
        /// </summary>
        /// <param name="position">Позиция</param>
        /// <returns>Элемент списка</returns>
        public override LogItem this[int position]
        {
            get { return items[position]; }
        }

        /// <summary>
        /// Количество элементов
        /// </summary>
        public override int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Получить отображение элемента
        /// </summary>
        /// <param name="position">Позиция</param>
        /// <param name="convertView">Текущий вид</param>
        /// <param name="parent">Родительский элемент</param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            LogItem item = items[position];

            View view = convertView;

            // A recycled row still shows the values of the item it held before, which is why every
            // field below is assigned on each call and not only when a new row is inflated.
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.LogItemTemplate, list, false);

            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutLogItemTemplateBackgroundColor).SetBackgroundColor(item.Background.ToAndroid());
            // Both the tint and the width of the color strip come from the battery percent. Its
            // height is fixed at 10 pixels.
            var color = LogConverters.PercentToColor(item.Percent).ToAndroid();
            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutLogItemTemplateColor).SetBackgroundColor(color);
            var width = LogConverters.PercentToWidth(item.Percent);
            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutLogItemTemplateColor).LayoutParameters = new LinearLayout.LayoutParams(width, 10);
            // The time uses the short time pattern of the current culture, for example 14:05. The
            // date goes in its own field.
            view.FindViewById<TextView>(Resource.Id.textLogTime).Text = item.Time.ToString("t");
            view.FindViewById<TextView>(Resource.Id.textLogDate).Text = item.Time.ToShortDate();
            view.FindViewById<TextView>(Resource.Id.textPercentChange).Text = LogConverters.PercentChangeToString(item.PercentChange);
            view.FindViewById<TextView>(Resource.Id.textPercentChange).SetTextColor(LogConverters.PercentChangeToColor(item.PercentChange).ToAndroid());
            view.FindViewById<TextView>(Resource.Id.textLogPercent).Text = $"{item.Percent}%";

            // Each icon name is built by LogConverters.BoolToImageName from the on or off state
            // plus a base name, then resolved as a drawable from the app's resources.
            view.FindViewById<ImageView>(Resource.Id.imageWifi).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, LogConverters.BoolToImageName(item.WifiOn, "Wifi")));
            view.FindViewById<ImageView>(Resource.Id.imageCellular).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, LogConverters.BoolToImageName(item.CellularOn, "Cellular")));
            view.FindViewById<ImageView>(Resource.Id.imageLocation).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, LogConverters.BoolToImageName(item.LocationOn, "LocationServices")));
            view.FindViewById<ImageView>(Resource.Id.imageBluetooth).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, LogConverters.BoolToImageName(item.BluetoothOn, "Bluetooth")));
            view.FindViewById<ImageView>(Resource.Id.imageMusic).SetImageDrawable(ResourceManager.GetDrawable(context.Resources, LogConverters.BoolToImageName(item.MusicOn, "Music")));

            view.FindViewById<TextView>(Resource.Id.textTimeLeft).Text = AppResources.StatsTimeLeft;
            view.FindViewById<TextView>(Resource.Id.textViewTimeLeft).Text = LogConverters.TicksToTimeSpan(item.TimeLeft, item.IsCharging);
            view.FindViewById<TextView>(Resource.Id.textNetwork).Text = AppResources.LogNetwork;
            // The raw network string is matched case-insensitively. Anything containing "wifi"
            // shows the localized Wi-Fi label, otherwise anything containing "mobile" shows the
            // mobile network label, and any other value is shown unchanged.
            string network = item.Network;
            if (item.Network.ToLower().Contains("wifi")) network = AppResources.ShortcutWifi;
            else if (item.Network.ToLower().Contains("mobile")) network = AppResources.MobileNetwork;
            view.FindViewById<TextView>(Resource.Id.textViewNetwork).Text = network;
            view.FindViewById<TextView>(Resource.Id.textTemperature).Text = $"{AppResources.Temperature}{AppResources.Colon}";
            // Setting index 0, which is also the default when nothing is stored, shows Celsius.
            // Any other index shows the item's Fahrenheit value.
            if (SettingsHelper.GetSetting("TemperatureScaleSelectedIndex", 0) == 0)
                view.FindViewById<TextView>(Resource.Id.textViewTemperature).Text = $"{item.Temperature}°C";
            else
                view.FindViewById<TextView>(Resource.Id.textViewTemperature).Text = $"{item.TemperatureF}°F";
            view.FindViewById<TextView>(Resource.Id.textVoltage).Text = $"{AppResources.Voltage}{AppResources.Colon}";
            view.FindViewById<TextView>(Resource.Id.textViewVoltage).Text = $"{item.Voltage} V";

            return view;
        }
    }
}
