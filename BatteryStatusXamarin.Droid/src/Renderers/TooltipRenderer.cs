/*
 * Shows a tooltip bubble anchored to the tooltip's parent element. The renderer builds a
 * RelativeLayout holding a ShapeEx, which paints a blue rounded rectangle with a triangular
 * pointer, and a white TextView laid over it. ShapeEx's constructor does all the geometry, using
 * the parent's location and size, the screen size and density from IDisplay, and the measured text
 * size. The renderer then reads AbsoluteX, AbsoluteY, padding and _textSize from it, so the shape
 * must be built before the text view is placed. Tooltip.Done ensures the layout is built only once
 * per element, and a click closes the tooltip.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BatteryStatusXamarin;
using BatteryStatusXamarin.Droid.Renderers;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Services;
using Plugin.CurrentActivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly:ExportRenderer(typeof(Tooltip), typeof(TooltipRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class TooltipRenderer : ViewRenderer
    {
        private Tooltip _tooltip;
        private RelativeLayout layout;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            _tooltip = Element as Tooltip;
            
            // If the element is not a Tooltip or has already been built, no native control is set
            // here.
            if(_tooltip != null && !_tooltip.Done)
            {
                layout = new RelativeLayout(Context);

                var shape = new ShapeEx(_tooltip, Context);

                TextView textView = new TextView(Context)
                {
                    Text = _tooltip.Text,
                };
                textView.SetTextColor(Color.FromHex("#ffffff").ToAndroid());
                textView.SetSingleLine(false);
                // The text wraps at the measured text width, so it breaks the same way it did when
                // the bubble was sized.
                textView.SetMaxWidth(shape._textSize[0]);

                RelativeLayout.LayoutParams textLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // The text starts at the bubble's top-left corner, inset by the density-scaled
                // padding.
                textLayoutParams.SetMargins(shape.AbsoluteX + shape.padding, shape.AbsoluteY + shape.padding, 0, 0);

                textView.LayoutParameters = textLayoutParams;

                layout.AddView(shape);
                layout.AddView(textView);

                SetNativeControl(layout);

                Control.Click += OnClick;

                // Done is set only after the native control is in place, so later element changes
                // skip rebuilding it.
                _tooltip.Done = true;
            }
        }

        /// <summary>
        /// This async void handler lets the click return while Close runs.
        /// </summary>
        private async void OnClick(object sender, EventArgs e)
        {
            if(_tooltip != null)
            {
                await _tooltip.Close();
            }
        }
    }

    /// <summary>
    /// Computes the tooltip's geometry once in Load and paints it in OnDraw. All coordinates are
    /// pixels in the space of the parent element's Location.
    /// </summary>
    public class ShapeEx : Android.Views.View
    {
        private Tooltip _tooltip;

        public int AbsoluteX;
        public int AbsoluteY;
        /// <summary>
        /// Holds the measured text size in pixels as [width, height].
        /// </summary>
        public int[] _textSize;
        /// <summary>
        /// Holds the parent element's Location as [x, y], the origin from which the pointer tip is
        /// measured.
        /// </summary>
        private int[] offset;

        private Android.Graphics.Path pointer;
        private Paint paint;
        public int padding = 12;
        private int doublePadding = 24;

        /// <summary>
        /// These fields hold the pointer tip's offset inside the parent: the parent's size in
        /// pixels times HorizontalPosition or VerticalPosition.
        /// </summary>
        float aligmentHorizontal;
        float aligmentVertical;
        int leftMargin;

        public ShapeEx(Tooltip tooltip, Context context) : base(context)
        {
            _tooltip = tooltip;

            Load();
        }

        public void Load()
        {
            paint = new Paint();
            pointer = new Path();

            paint.SetStyle(Paint.Style.Fill);
            paint.Color = Color.FromHex("#27aae1").ToAndroid();

            // The anchor is copied from the parent's Location at construction, so later moves of
            // the parent are not followed.
            offset = new int[] { _tooltip.ParentElement.Location[0], _tooltip.ParentElement.Location[1] };

            IDisplay display = DependencyService.Get<IDisplay>();
            // Padding is scaled by density; at density 2.0 padding becomes 24 px and
            // doublePadding becomes 48 px.
            padding = (int)(12 * display.Density);
            doublePadding = 2 * padding;

            float widthPx = display.WidthPx;

            // The tooltip width is converted from units to pixels and clamped to the screen width
            // minus two paddings. A width of zero or less falls back to that full available width.
            double textWidth = _tooltip.Width * display.Density;
            if (textWidth > widthPx - doublePadding)
            {
                textWidth = widthPx - doublePadding;
            }
            else if(textWidth <= 0)
            {
                textWidth = widthPx - doublePadding;
            }

            // The text is measured at most textWidth minus two more paddings wide. For example, on
            // a 1080 px screen at density 2 with a tooltip width of 300, textWidth is 600 and the
            // limit is 552. DrawTextOnCanvas ignores the left and top arguments.
            _textSize = DrawTextOnCanvas(_tooltip.Text, (int)textWidth - doublePadding, display.HeightPx, leftMargin + padding, offset[1] + (int)aligmentVertical + padding + 20);

            // The bubble width is recomputed from the actual text width plus padding and clamped
            // the same way, so short text gives a narrow bubble.
            textWidth = _textSize[0] + doublePadding;
            if (textWidth > widthPx - doublePadding)
            {
                textWidth = widthPx - doublePadding;
            }
            else if (textWidth <= 0)
            {
                textWidth = widthPx - doublePadding;
            }
            
            float parentWidth = (float)_tooltip.ParentElement.Width * display.Density;
            float parentHeight = (float)_tooltip.ParentElement.Height * display.Density;

            // For example, a parent 100 units wide at density 2 with HorizontalPosition 0.5 puts
            // the tip 100 px from the parent's left edge.
            aligmentHorizontal = parentWidth * (float)_tooltip.HorizontalPosition;

            // Right-aligns the bubble: on a 1080 px screen with padding = 24 and text 400 px wide,
            // 1080 - 24 - 400 - 48 = 608.
            leftMargin = (int)(widthPx - padding - _textSize[0] - doublePadding);
            aligmentVertical = parentHeight * (float)_tooltip.VerticalPosition;

            // These two clamps keep at least one padding between the bubble and each screen edge.
            if (leftMargin < padding)
            {
                leftMargin = padding;
            }

            if (leftMargin + textWidth > widthPx - padding)
            {
                leftMargin = (int)(widthPx - textWidth - padding);
            }

            // When the bubble, text plus two paddings, is taller than the room above the anchor, it
            // goes below it with the pointer facing up; otherwise it goes above with the pointer
            // facing down.
            if (_textSize[1] + doublePadding > offset[1])
            {
                // The pointer is a right triangle 20 px wide whose vertical edge is at tip x + 10.
                // It runs from the anchor down 21 px, while the bubble starts 20 px below the
                // anchor, so the two overlap by one pixel.
                pointer.MoveTo(offset[0] + aligmentHorizontal - 0 + 10, offset[1] + aligmentVertical);
                pointer.LineTo(offset[0] + aligmentHorizontal - 0 + 10, offset[1] + aligmentVertical + 21);
                pointer.LineTo(offset[0] + aligmentHorizontal - 0 - 10, offset[1] + aligmentVertical + 21);
                pointer.Close();

                AbsoluteX = leftMargin;
                AbsoluteY = offset[1] + (int)aligmentVertical + 20;
            }
            else
            {
                // Facing down, the triangle spans from 2 px above the anchor to 20 px below it.
                // The bubble's bottom edge sits exactly at the anchor.
                pointer.MoveTo(offset[0] + aligmentHorizontal - 0 + 10, offset[1] + aligmentVertical - 2);
                pointer.LineTo(offset[0] + aligmentHorizontal - 0 + 10, offset[1] + aligmentVertical + 20);
                pointer.LineTo(offset[0] + aligmentHorizontal - 0 - 10, offset[1] + aligmentVertical - 2);
                pointer.Close();

                AbsoluteX = leftMargin;
                // AbsoluteY is the bubble's top edge, so the renderer's text view lines up with
                // the rectangle drawn in OnDraw.
                AbsoluteY = offset[1] + (int)aligmentVertical - _textSize[1] - doublePadding;
            }

            // The element is made visible but fully transparent here; OnDraw then fades it in.
            _tooltip.IsVisible = true;
            _tooltip.Opacity = 0;            
        }

        /// <summary>
        /// The same above-or-below test is repeated here so that the rectangle matches AbsoluteX
        /// and AbsoluteY; corners have a radius of 10. After drawing, the method waits 10 ms and
        /// then fades the element to full opacity over 250 ms. Because it is async void, drawing
        /// returns before the fade ends, and every redraw starts another fade.
        /// </summary>
        protected async override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (_textSize[1] + doublePadding > offset[1])
            {
                canvas.DrawPath(pointer, paint);
                canvas.DrawRoundRect(new RectF(leftMargin, offset[1] + aligmentVertical + 20, leftMargin + _textSize[0] + doublePadding, offset[1] + aligmentVertical + 20 + _textSize[1] + doublePadding), 10, 10, paint);
            }
            else
            {
                canvas.DrawPath(pointer, paint);
                canvas.DrawRoundRect(new RectF(leftMargin, offset[1] + aligmentVertical - _textSize[1] - doublePadding, leftMargin + _textSize[0] + doublePadding, offset[1] + aligmentVertical), 10, 10, paint);
            }

            await System.Threading.Tasks.Task.Delay(10);
            await _tooltip.FadeTo(1, 250, Easing.CubicOut);
        }

        /// <summary>
        /// Measures the text with a throwaway TextView under AtMost limits for width and height and
        /// returns [MeasuredWidth, MeasuredHeight]. Nothing is drawn, and left and top are not
        /// used.
        /// </summary>
        private int[] DrawTextOnCanvas(string text, int width, int maxHeight, int left, int top)
        {
            TextView textView = new TextView(Context);
            textView.SetText(text.ToCharArray(), 0, text.Length);
            textView.SetWillNotCacheDrawing(true);
            textView.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), Android.Views.View.MeasureSpec.MakeMeasureSpec(maxHeight, MeasureSpecMode.AtMost));
           
            return new int[] { textView.MeasuredWidth, textView.MeasuredHeight };
        }
    }
}
