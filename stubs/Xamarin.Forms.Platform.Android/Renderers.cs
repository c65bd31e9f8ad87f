// Stand-in for Xamarin.Forms.Platform.Android's [ExportRenderer], renderer base classes and helpers: shapes only, since nothing is rendered on the stand-in device.
using System;
using System.ComponentModel;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context) { }
        protected VisualElementRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TElement Element { get; private set; }
        public AViewGroup ViewGroup => this;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer() { }
        protected ViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView> { }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button> { }
    public class LabelRenderer : ViewRenderer<Label, TextView> { }
    public class PickerRenderer : ViewRenderer<Picker, EditText> { }
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView> { }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer() { }
        public PageRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ScrollViewRenderer : VisualElementRenderer<ScrollView>
    {
        public ScrollViewRenderer() { }
        public ScrollViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Platform { }

    public static class ResourceManager
    {
        /// <summary>The drawable of that name, or null when the app has none.</summary>
        public static Drawable GetDrawable(this Resources resource, string name)
        {
            var id = resource.GetIdentifier(name, "drawable", Forms.Context?.PackageName);
            return id == 0 ? null : resource.GetDrawable(id);
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }
}
