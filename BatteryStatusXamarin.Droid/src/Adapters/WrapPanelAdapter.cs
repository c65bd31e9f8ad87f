using Android.App;
using Android.Views;
using Android.Widget;
using Shared.Helpers;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using View = Android.Views.View;


namespace BatteryStatusXamarin.Droid.Adapters
{
    /// <summary>
    /// Адаптер для списка цветов
    /// </summary>
    public class WrapPanelAdapter : BaseAdapter<string>
    {
        string[] items;
        Activity context;
        GridView list;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="items">Эдементы списка</param>
        public WrapPanelAdapter(Activity context, string[] items, GridView list) : base()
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
            return position;
        }

        /// <summary>
        /// Получить элемент
        /// </summary>
        /// <param name="position">Позиция</param>
        /// <returns>Элемент</returns>
        public override string this[int position]
        {
            get { return items[position]; }
        }

        /// <summary>
        /// Получить количество элементов
        /// </summary>
        public override int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Получить отображение элемента
        /// </summary>
        /// <param name="position">Позиция</param>
        /// <param name="convertView">Текущий отображение</param>
        /// <param name="parent">Родительский элемент</param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            string item = items[position];

            View view = convertView;

            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.ColorItemTemplate, list, false);

            // Each item must be a hex colour string that Color.FromHex can parse.
            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutColorItemTemplateBackgroundColor).SetBackgroundColor(Color.FromHex(item).ToAndroid());

            // Three equal squares per row across the screen minus 48 dp. For example, 1080 px at
            // density 3 gives (1080 − 144) / 3 = 312 px.
            var width = (int)(Application.Context.Resources.DisplayMetrics.WidthPixels - 48 * Application.Context.Resources.DisplayMetrics.Density) / 3;
            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutColorItemTemplateBackgroundColor).LayoutParameters = new AbsListView.LayoutParams(width, width);

            return view;
        }
    }
}
