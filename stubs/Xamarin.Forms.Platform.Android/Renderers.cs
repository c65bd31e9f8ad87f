// Stand-in for Xamarin.Forms.Platform.Android's [ExportRenderer], renderer base classes and helpers: renderers get their element and place their native view; nothing is drawn.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms.Internals;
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

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        static readonly string[] BoundsProperties = { "X", "Y", "Width", "Height" };

        protected VisualElementRenderer() : base(Forms.Context) { }
        protected VisualElementRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        public AViewGroup ViewGroup => this;

        /// <summary>
        /// A non-TElement argument fails here at the cast with InvalidCastException, while
        /// Xamarin.Forms throws ArgumentException. A handler added to an earlier element also stays
        /// attached in this stub, while Xamarin.Forms removes it from the old element.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            Element.PropertyChanged += (sender, e) =>
            {
                if (BoundsProperties.Contains(e.PropertyName)) UpdateLayout();
                OnElementPropertyChanged(sender, e);
            };
            UpdateLayout();
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        // The view sits where the element is, in pixels from the view of the nearest parent element that has a renderer.
        void UpdateLayout()
        {
            double x = 0, y = 0;
            var parent = Platform.RenderedParent(Element);
            for (Element e = Element; e != parent; e = e.Parent)
                if (e is VisualElement visual)
                {
                    x += visual.X;
                    y += visual.Y;
                }
            var density = Resources.DisplayMetrics.Density;
            Layout((int)(x * density), (int)(y * density), (int)((x + Element.Width) * density), (int)((y + Element.Height) * density));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer() { }
        protected ViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TNativeView Control { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && CreateNativeControl() is TNativeView control) SetNativeControl(control);
        }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView> { }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        protected override TextView CreateNativeControl() => new TextView(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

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

    public class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The renderer that an [ExportRenderer] registers for the element's type or its nearest base, handed the element; null where none is.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element);
            if (renderer == null) return null;
            Renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>The nearest parent element that has a renderer, or null.</summary>
        internal static VisualElement RenderedParent(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                if (parent is VisualElement visual && GetRenderer(visual) != null) return visual;
            return null;
        }

        /// <summary>Joins the renderer's view to the view of its rendered parent.</summary>
        internal static void Attach(IVisualElementRenderer renderer)
        {
            var parent = RenderedParent(renderer.Element);
            if (parent != null && renderer.View.Parent == null) ((AViewGroup)GetRenderer(parent).View).AddView(renderer.View);
        }
    }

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
