// Stand-in for Mono.Android's Android.Widget: views that keep what the code sets (text, checked state, adapters) and RemoteViews that keep each value per view id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public IOnItemClickListener OnItemClickListener { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>Taps a row: OnItemClickListener and ItemClick hear it.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            OnItemClickListener?.OnItemClick(this, view, position, id);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return OnItemClickListener != null || ItemClick != null;
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public class ItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// Only the position is kept, whereas the Mono.Android class also exposes Parent, View
            /// and Id.
            /// </summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Position = position; }
            public int Position { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        IListAdapter _adapter;

        protected AbsListView(Context context) : base(context) { }

        /// <summary>The list asks its adapter for the view of each row; every row is on the stand-in's screen.</summary>
        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                // Every row is built at once with a null convertView and nothing is reused, while
                // Android's ListView and GridView build only visible rows and recycle scrolled-off
                // views.
                _adapter = value;
                RemoveAllViews();
                for (int i = 0; i < (value?.Count ?? 0); i++)
                    AddView(value.GetView(i, null, this));
            }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
        }
    }

    public enum StretchMode { NoStretch = 0, StretchSpacing = 1, StretchColumnWidth = 2 }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public virtual StretchMode StretchMode { get; set; }
        /// <summary>
        /// The column count is ignored, whereas Android lays the grid out in that many columns.
        /// </summary>
        public virtual void SetNumColumns(int numColumns) { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public virtual int DividerHeight { get; set; }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public virtual int ColumnCount { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public virtual Drawable IndeterminateDrawable { get; set; } = new ClipDrawable(null, 0, 0);
        public virtual bool Indeterminate { get; set; }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public virtual Typeface Typeface { get; set; }
        public virtual TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual GravityFlags Gravity { get; set; }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);
        /// <summary>
        /// These setters, through SetHorizontallyScrolling, keep nothing, so color, lines, size and
        /// input type have no effect, unlike TextView on Android.
        /// </summary>
        public virtual void SetTextColor(Color color) { }
        public virtual void SetHintTextColor(Color color) { }
        public virtual void SetMinLines(int minLines) { }
        public virtual void SetMaxLines(int maxLines) { }
        public virtual void SetSingleLine(bool singleLine) { }
        public virtual void SetMaxWidth(int maxPixels) { }
        public virtual void SetLineSpacing(float add, float mult) { }
        public virtual void SetRawInputType(InputTypes type) { }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { }
        public virtual void SetHorizontallyScrolling(bool whether) { }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;

        protected CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    /// <summary>
    /// Keeps each value set per view id; Values keys are (viewId, what): "text", "textSize", "image" (a resource id), "bitmap",
    /// "click" (PendingIntent), "fillIn" (Intent), "adapter" (Intent), "emptyView", "template" (PendingIntent), or SetInt's method name.
    /// </summary>
    public class RemoteViews : Java.Lang.Object
    {
        readonly Dictionary<(int ViewId, string Key), object> _values = new Dictionary<(int, string), object>();

        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }

        public int LayoutId { get; }
        public IReadOnlyDictionary<(int ViewId, string Key), object> Values => _values;
        public object Get(int viewId, string key) => _values.TryGetValue((viewId, key), out var v) ? v : null;
        public string GetText(int viewId) => Get(viewId, "text") as string;

        public void SetTextViewText(int viewId, string text) => _values[(viewId, "text")] = text;
        /// <summary>
        /// The unit is dropped and only the number is kept, whereas Android applies the size in the
        /// given unit.
        /// </summary>
        public virtual void SetTextViewTextSize(int viewId, int units, float size) => _values[(viewId, "textSize")] = size;
        public virtual void SetImageViewBitmap(int viewId, Bitmap bitmap) => _values[(viewId, "bitmap")] = bitmap;
        public virtual void SetImageViewResource(int viewId, int srcId) => _values[(viewId, "image")] = srcId;
        /// <summary>
        /// Only the value is stored under the method name, whereas Android calls that method on the
        /// view by reflection when the views are applied, failing if none exists.
        /// </summary>
        public virtual void SetInt(int viewId, string methodName, int value) => _values[(viewId, methodName)] = value;
        public virtual void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => _values[(viewId, "fillIn")] = fillInIntent;
        public virtual void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => _values[(viewId, "click")] = pendingIntent;
        public virtual void SetRemoteAdapter(int viewId, Intent intent) => _values[(viewId, "adapter")] = intent;
        public virtual void SetEmptyView(int viewId, int emptyViewId) => _values[(viewId, "emptyView")] = emptyViewId;
        public virtual void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => _values[(viewId, "template")] = pendingIntentTemplate;

        /// <summary>What the views show: each non-empty text and each image, by view id name.</summary>
        public override string ToString() => string.Join(", ", _values
            .Where(v => v.Key.Key == "text" && !string.IsNullOrEmpty((string)v.Value) || v.Key.Key == "image")
            .Select(v => (ResourceTable.NameOf(v.Key.ViewId)?.Name ?? v.Key.ViewId.ToString()) + ": "
                + (v.Key.Key == "image" ? "@" + (ResourceTable.NameOf((int)v.Value)?.Name ?? v.Value.ToString()) : v.Value)));
    }

    public abstract class RemoteViewsService : Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);
        /// <summary>
        /// This returns null, so nothing binds and OnGetViewFactory is not reached through binding,
        /// whereas Android's service returns a binder that serves the factory.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

        public interface IRemoteViewsFactory
        {
            int Count { get; }
            bool HasStableIds { get; }
            RemoteViews LoadingView { get; }
            int ViewTypeCount { get; }
            long GetItemId(int position);
            RemoteViews GetViewAt(int position);
            void OnCreate();
            void OnDataSetChanged();
            void OnDestroy();
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { TextFlagNoSuggestions = 0x80000 }

    public class TextUtils : Java.Lang.Object
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt() { }
            public static TruncateAt End { get; } = new TruncateAt();
        }
    }
}

// Namespaces that the Android part imports without using a type from them.
namespace Android.Text.Format { internal static class NamespacePlaceholder { } }
namespace Android.Text.Method { internal static class NamespacePlaceholder { } }

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public enum DisplayMetricsDensity { Low = 120, Medium = 160, Tv = 213, High = 240, Xhigh = 320, D400 = 400, Xxhigh = 480, D560 = 560, Xxxhigh = 640 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }
}

namespace Android.Webkit
{
    public enum ClientError { Unknown = -1 }

    public interface IValueCallback { }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool AllowContentAccess { get; set; }
        public virtual bool LoadsImagesAutomatically { get; set; }
    }

    /// <summary>Loads nothing: it keeps the URL it was given.</summary>
    public class WebView : ViewGroup
    {
        WebViewClient _client;

        public WebView(Context context) : base(context) { }
        public virtual WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public virtual void SetWebViewClient(WebViewClient client) => _client = client;
        /// <summary>
        /// The client set above is never called, while Android reports OnPageStarted and
        /// OnPageFinished to it.
        /// </summary>
        public virtual void LoadUrl(string url) => Url = url;
        /// <summary>
        /// The script is not run and resultCallback is never called, unlike Android.
        /// </summary>
        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }
}
