// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: the types the code builds; a bitmap keeps the fills made on it, nothing is drawn.
using System.Collections.Generic;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public Color(int r, int g, int b, int a) { A = (byte)a; R = (byte)r; G = (byte)g; B = (byte)b; }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color Transparent => new Color(0);
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
        public static implicit operator int(Color color) => color.ToArgb();
        public override string ToString() => "#" + ((uint)ToArgb()).ToString("x8");
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        /// <summary>What canvases filled on it, in order: the area and its colour (nothing is drawn).</summary>
        public List<(float Left, float Top, float Right, float Bottom, Color Color)> Fills { get; } = new List<(float, float, float, float, Color)>();
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap _bitmap;
        public Canvas(Bitmap bitmap) { _bitmap = bitmap; }
        public virtual void DrawRect(float left, float top, float right, float bottom, Paint paint) => _bitmap.Fills.Add((left, top, right, bottom, paint.Color));
        public virtual void DrawColor(Color color) => _bitmap.Fills.Add((0, 0, _bitmap.Width, _bitmap.Height, color));
        /// <summary>
        /// Draws and records nothing, so unlike Canvas.DrawRect no entry is added to Bitmap.Fills.
        /// </summary>
        public virtual void DrawPath(Path path, Paint paint) { }
        public virtual void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Color Color { get; set; }
        public float TextSize { get; set; }
        /// <summary>
        /// Leaves bounds untouched, unlike Android, which fills it with the measured extent of the
        /// text.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds) { }
        public virtual void SetStyle(Style style) { }

        public sealed class Style : Java.Lang.Object
        {
            Style() { }
            public static Style Fill { get; } = new Style();
        }
    }

    public class Path : Java.Lang.Object
    {
        public virtual void MoveTo(float x, float y) { }
        public virtual void LineTo(float x, float y) { }
        public virtual void Close() { }
    }

    public class Point : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode() { }
            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
    }

    public sealed class RectF : Java.Lang.Object
    {
        /// <summary>
        /// The coordinates are ignored and not stored, unlike Android's RectF, which keeps them in
        /// its fields.
        /// </summary>
        public RectF(float left, float top, float right, float bottom) { }
    }

    public class SurfaceTexture : Java.Lang.Object { }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    public class Typeface : Java.Lang.Object
    {
        Typeface() { }
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public int Level { get; private set; }
        public bool SetLevel(int level) { Level = level; return true; }
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    internal sealed class ResourceDrawable : Drawable
    {
        internal ResourceDrawable(string name) { Name = name; }
        internal string Name { get; }
        public override string ToString() => Name;
    }

    public enum ClipDrawableOrientation { Horizontal = 1, Vertical = 2 }

    public class ClipDrawable : Drawable
    {
        public ClipDrawable(Drawable drawable, GravityFlags gravity, ClipDrawableOrientation orientation) { }
    }
}
