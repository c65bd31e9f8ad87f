/*
 * Feeds the rows of a home-screen collection widget that shows one tile per configured shortcut.
 * When the host calls OnDataSetChanged, PopulateList reads this widget's saved shortcut ids and
 * label flag from text files keyed by the widget id. It resolves the ids into Shortcut objects and
 * stores them in items, which Count and GetViewAt then read. Each row is a RemoteViews built from
 * the ShortcutWidgetLine layout with a value bar, subtext, label, icon, background and a click
 * fill-in intent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using Shared.Model;
using Xamarin.Forms.Platform.Android;

namespace BatteryStatusXamarin.Droid.Adapters
{
    public class ShortcutsWidgetProvider : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        private List<Shortcut> items;
        private Context context;
        private int appWidgetId;
        private bool _showLabels;
        private int _maxItems=1;

        public ShortcutsWidgetProvider(Context context, Intent intent)
        {
            this.context = context;
            // The widget id, 0 when the intent carries none, selects which saved configuration
            // files PopulateList reads.
            appWidgetId = intent.GetIntExtra("appWidgetId", 0);
            ShortcutsHelper.Init(context);
        }
        /// <summary>
        /// OnDataSetChanged waits for it, so GetViewAt and Count see the whole list.
        /// </summary>
        async Task PopulateList()
        {
            // A fresh list replaces the old one on each run, so shortcuts taken out of the
            // configuration drop out of the widget.
            items = new List<Shortcut>();
            var count = ShortcutsHelper.GetShortcutsCount(context);
            string[] selitems=null;

            List<int> confItems=new List<int>();

            var op=new FileOperations();
            var itemsString =await op.LoadText("ShortcutWidgetItems" + appWidgetId.ToString());
            var labelsString = await op.LoadText("ShortcutWidgetLabels" + appWidgetId.ToString());

            // Only the exact text "1" turns labels on; an empty or missing value leaves them off.
            _showLabels = labelsString == "1";

            if (!String.IsNullOrEmpty(itemsString))
                    selitems = itemsString.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // Each entry must be an integer, because int.Parse throws on anything else and that
            // exception reaches OnDataSetChanged.
            if (selitems != null)
                foreach (string item in selitems)
                    confItems.Add(int.Parse(item));

            _maxItems = count;

            Shortcut longest = null;
            // At most count configured ids are tried, and an id whose shortcut resolves to null
            // still uses up a slot; for ids "3,5,7" with count 2, only 3 and 5 are looked up.
            for (int i = 0; i < confItems.Count && i < count; i++)
            {
                var sh = ShortcutsHelper.GetShortcut(context, (SettingShortcut)confItems[i]);
                if (sh != null)
                {
                    items.Add(sh);

                    if (longest == null || longest.Name.Length < sh.Name.Length)
                        longest = sh;
                }
            }

            // With labels shown, the shortcut with the longest name is moved to the front; on
            // equal lengths the first one found stays there.
            if (_showLabels && longest != null)
            {
                items.Remove(longest);
                items.Insert(0, longest);
            }
        }
        public RemoteViews GetViewAt(int position)
        {
            // A position past the end of items is reported with the cap and the position, and no
            // view is returned for it.
            if (position >= items.Count)
            {
                try
                {
                    if (Xamarin.Insights.IsInitialized)
                        Xamarin.Insights.Report(null, "ShorcutItemNull", string.Format("{0}:{1}", _maxItems, position));
                }
                catch
                {
                }
                return null;
            }
            var row = new RemoteViews(context.PackageName, Resource.Layout.ShortcutWidgetLine);
            var origialColor=context.Resources.GetColor(Resource.Color.widgetgray);
            var selected=Resource.Drawable.item_shortcut_widget_active;

            //SET VALUE                        
            if (items[position].Id == SettingShortcut.Brightness)
            {
                // The bar's width scales SettingValue from 0–255 onto the 50 px bitmap, so a value
                // of 128 draws 128 * 50 / 255 ≈ 25.1 px; a value of 0 or less gets a blank 1×1
                // bitmap instead.
                if (items[position].SettingValue > 0)
                {
                    var paint = new Paint { AntiAlias = true, StrokeWidth = 1f, Color = origialColor };
                    var bitmap = Bitmap.CreateBitmap(50, 50, Bitmap.Config.Argb8888);
                    var canvas = new Canvas(bitmap);
                    canvas.DrawRect(0, 0, (float)(items[position].SettingValue * 50 / 255.0), 50, paint);

                    row.SetImageViewBitmap(Resource.Id.shortcutwitget_value, bitmap);
                }
                else
                {
                    var bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
                    var canvas = new Canvas(bitmap);
                    canvas.DrawColor(Color.Transparent);
                    row.SetImageViewBitmap(Resource.Id.shortcutwitget_value, bitmap);
                }
            }
            else
            {
                var bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);
                canvas.DrawColor(Color.Transparent);
                row.SetImageViewBitmap(Resource.Id.shortcutwitget_value, bitmap);
            }

            //SET SUBTEXT
            if (items[position].Id == SettingShortcut.SleepTimeout)
            {
                row.SetTextViewText(Resource.Id.shortcutwitget_subtext, items[position].ExtraText);
                // Unit 2 is scaled pixels; every other shortcut gets an empty subtext at size 0.
                row.SetTextViewTextSize (Resource.Id.shortcutwitget_subtext,2, 10f);
            }
            else
            {
                row.SetTextViewText(Resource.Id.shortcutwitget_subtext, "");
                row.SetTextViewTextSize (Resource.Id.shortcutwitget_subtext,2, 0f);
            }

            //SET LABEL            
            if (_showLabels)
            {
                row.SetTextViewText (Resource.Id.shortcutwitget_label, items [position].Name);

                int wordsPerLine = 1;
                int fontSize = 14;
                int widthPx = 52;

                Rect bounds = new Rect();
                Paint textPaint = new Paint ();

                // Shrinks the font one step at a time from 14 until the measured name fits a 52 px
                // width or the size reaches 10. For example, a name measuring 70 px at size 14
                // gives ceil(70 / 52) = 2, so size 13 is tried next.
                while (true)
                {
                    textPaint.TextSize = fontSize;
                    textPaint.GetTextBounds (items [position].Name, 0, items [position].Name.Length, bounds);
                    wordsPerLine = (int)Math.Ceiling ((float)bounds.Width () / (float)widthPx);
                    if (fontSize == 10 || wordsPerLine == 1)
                        break;
                    fontSize--;
                }          

                row.SetTextViewTextSize (Resource.Id.shortcutwitget_label, 2, fontSize);

            } else {
                row.SetTextViewTextSize (Resource.Id.shortcutwitget_label, 2, 0f);
            }

            //SET BACKGROUND                        
            selected = Resource.Drawable.item_shortcut_widget_active;
             
            var color1Original = items[position].Color.ToAndroid();
            var color2Original = items[position].Color2.ToAndroid();

            // If either shortcut colour matches widgetgray exactly in all four channels,
            // non-brightness tiles get the plain gray background instead of the active drawable.
            if ((color1Original.A == origialColor.A && color1Original.R == origialColor.R && color1Original.G == origialColor.G && color1Original.B == origialColor.B) ||
                (color2Original.A == origialColor.A && color2Original.R == origialColor.R && color2Original.G == origialColor.G && color2Original.B == origialColor.B))
            {
                if (items[position].Id != SettingShortcut.Brightness)
                    selected = Resource.Color.widgetgray;
            }

            // The icon file name without ".png" is looked up as a drawable resource; GetIdentifier
            // returns 0 when no resource has that name.
            var iconString = items[position].Icon.Replace(".png", "");
            int iconId = context.Resources.GetIdentifier(iconString, "drawable", context.PackageName);

            row.SetImageViewResource(Resource.Id.shortcutwitget_icon, iconId);
            row.SetInt(Resource.Id.shortcut_layout, "setBackgroundResource", selected);

            // set a fill-intent which will be used to fill-in the pending intent template
            var fillInIntent = new Intent();
            var extras = new Bundle();
            // A tap on the icon carries the name of the shortcut's Id under the key
            // "shortcutitem".
            extras.PutString("shortcutitem", items[position].Id.ToString());
            fillInIntent.PutExtras(extras);
            row.SetOnClickFillInIntent(Resource.Id.shortcutwitget_icon, fillInIntent);

            return row;
        }

        public void OnCreate()
        {
        }

        public void OnDataSetChanged()
        {
            // Blocks the caller until the list is fully loaded; a failure inside PopulateList
            // surfaces here wrapped in an AggregateException.
            PopulateList().Wait();
        }

        public void OnDestroy()
        {
        }

        public bool HasStableIds => true;

        public RemoteViews LoadingView => null;

        public int ViewTypeCount => 1;

        public long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Reports 0 until PopulateList has run for the first time.
        /// </summary>
        public int Count => items?.Count ?? 0;
    }
}
