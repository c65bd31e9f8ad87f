// Stand-in for Mono.Android's Android.Views: a view tree built from the app's layout XML (ids, children, layout params) and placed by Layout; no measuring or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        int _paddingTop, _paddingBottom;

        public View(Context context) { Context = context; }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = Application.Context; }

        public Context Context { get; }
        public virtual Resources Resources => (Context ?? Application.Context).Resources;
        public virtual int Id { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int MeasuredWidth { get; protected set; }
        public int MeasuredHeight { get; protected set; }
        public virtual int PaddingTop => _paddingTop;
        public virtual int PaddingBottom => _paddingBottom;

        public event EventHandler Click;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Taps the view: raises Click.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public View FindViewById(int id) => Id == id ? this : (this as ViewGroup)?.Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void SetBackgroundColor(Color color) { }
        public virtual void SetBackgroundDrawable(Drawable background) { }
        /// <summary>
        /// Left and right padding are dropped; Android keeps all four sides and requests a new
        /// layout.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom) { _paddingTop = top; _paddingBottom = bottom; }
        public virtual void ScrollBy(int x, int y) { }
        public virtual void SetWillNotCacheDrawing(bool willNotCacheDrawing) { }
        /// <summary>Places the view in its parent, in pixels.</summary>
        public void Layout(int l, int t, int r, int b) { Left = l; Top = t; }

        // The window fills the screen: both are the sum of the positions up the view tree.
        public virtual void GetLocationOnScreen(int[] outLocation) => GetLocationInWindow(outLocation);
        public virtual void GetLocationInWindow(int[] outLocation)
        {
            outLocation[0] = outLocation[1] = 0;
            for (var view = this; view != null; view = view.Parent) { outLocation[0] += view.Left; outLocation[1] += view.Top; }
        }
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        protected virtual void OnDraw(Canvas canvas) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(MotionEvent e) { Event = e; }
            public MotionEvent Event { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) { Event = e; }
            public MotionEvent Event { get; }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
    }

    public enum MeasureSpecMode { AtMost = int.MinValue, Unspecified = 0, Exactly = 0x40000000 }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => Children[index];
        public virtual void AddView(View child)
        {
            // A child that already has a parent is added anyway, where Android throws
            // IllegalStateException until the old parent removes it.
            Children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// For a view that is not a child, IndexOf gives -1 and RemoveViewAt throws, whereas
        /// Android's RemoveView does nothing.
        /// </summary>
        public virtual void RemoveView(View view) => RemoveViewAt(Children.IndexOf(view));
        public virtual void RemoveViewAt(int index)
        {
            Children[index].Parent = null;
            Children.RemoveAt(index);
        }
        public virtual void RemoveAllViews() { while (Children.Count > 0) RemoveViewAt(0); }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public virtual void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    /// <summary>Builds views from res/layout/NAME.xml beside the binaries: the element names pick the Android.Widget/Android.Views classes.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context _context;

        internal LayoutInflater(Context context) { _context = context; }

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(ResourceTable.LoadXml("layout", ResourceTable.Name(resource, "layout")));
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement element)
        {
            if (element.Name.LocalName == "include")
                return Build(ResourceTable.LoadXml("layout", ((string)element.Attribute("layout")).Split('/').Last()));
            var tag = element.Name.LocalName.Split('.').Last();
            // An unknown tag becomes a ViewGroup if it has child elements, else a plain View,
            // whereas Android's inflater throws InflateException.
            var type = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + tag))
                .FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t)) ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, _context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null) view.Id = ResourceTable.Find("id", id.Split('/').Last());
            // Always plain ViewGroup.LayoutParams with no margins, whereas Android has the parent
            // build its own kind, such as LinearLayout.LayoutParams.
            view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)element.Attribute(AndroidNs + "layout_width")), Size((string)element.Attribute(AndroidNs + "layout_height")));
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) group.AddView(Build(child));
            return view;
        }

        /// <summary>
        /// dp is truncated: "1.3dp" at density 1.5 is 1.95, so 1 px, where Android rounds to 2; a
        /// missing value gives WrapContent, where Android throws.
        /// </summary>
        static int Size(string value) =>
            value == null || value == "wrap_content" ? ViewGroup.LayoutParams.WrapContent
            : value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : value.EndsWith("dp") || value.EndsWith("dip") ? (int)(float.Parse(value.TrimEnd('d', 'i', 'p'), System.Globalization.CultureInfo.InvariantCulture) * DeviceState.Metrics.Density)
            : int.TryParse(value.Replace("px", ""), out var px) ? px : ViewGroup.LayoutParams.WrapContent;
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener _listener;
        MotionEvent _down;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }
        public GestureDetector(IOnGestureListener listener) { _listener = listener; }

        // When the finger lifts: a tap if it stayed within the touch slop (8 dp), else a fling if it moved faster than 50 dp/s.
        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down) { _down = ev; return _listener.OnDown(ev); }
            // Move and Cancel are ignored, so OnScroll, OnShowPress and OnLongPress never fire,
            // unlike Android's detector.
            if (ev.Action != MotionEventActions.Up || _down == null) return false;
            var down = _down;
            _down = null;
            float dx = ev.RawX - down.RawX, dy = ev.RawY - down.RawY, density = DeviceState.Metrics.Density;
            // The test is in squared pixels: at density 2 the slop is 16 px, so a move of (10, 10)
            // gives 200 <= 256, a tap however long the hold, unlike Android after a long press.
            if (dx * dx + dy * dy <= 64 * density * density) return _listener.OnSingleTapUp(ev);
            // Velocity is the average over the whole press, at least 1 ms: 300 px in 200 ms is
            // 1500 px/s, whereas Android uses a VelocityTracker on recent movement.
            float seconds = Math.Max(1, ev.EventTime - down.EventTime) / 1000f, vx = dx / seconds, vy = dy / seconds;
            return Math.Max(Math.Abs(vx), Math.Abs(vy)) >= 50 * density && _listener.OnFling(down, ev, vx, vy);
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }

    [Flags]
    public enum GravityFlags { End = 0x800005, Bottom = 0x50 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float x, float y, long eventTime) { Action = action; RawX = x; RawY = y; EventTime = eventTime; }
        public float RawX { get; }
        public float RawY { get; }
        public MotionEventActions Action { get; }
        public long EventTime { get; }
    }

    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture) { }
    }

    public class TextureView : View
    {
        public TextureView(Context context) : base(context) { }
        public virtual ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800 }

    public class Window : Java.Lang.Object
    {
        internal Window() { }
        /// <summary>The window flags now set (KeepScreenOn, Fullscreen...).</summary>
        public WindowManagerFlags Flags { get; private set; }
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public virtual void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public void ShowInputMethodPicker() => DeviceState.Show("[shown] input method picker");
    }
}
