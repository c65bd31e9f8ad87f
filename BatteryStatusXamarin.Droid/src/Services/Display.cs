/*
 * Reports screen size, density and orientation from the application context's resources, and can
 * request an orientation change or find a view's position. Dp sizes come from the current
 * configuration and pixel sizes from display metrics. Every property reads the live value each
 * time it is accessed.
 */
using Xamarin.Forms;
using Android.App;
using Android.Content.PM;
using BatteryStatusXamarin.Services;
using DisplayMetricsDensity = BatteryStatusXamarin.Services.DisplayMetricsDensity;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.Display))]

namespace BatteryStatusXamarin.Droid.Services
{
    public class Display : IDisplay
    {
        public Display()
        {
        }

        public int HeightDp
        {
            get
            {
                return Android.App.Application.Context.Resources.Configuration.ScreenHeightDp;
            }
        }

        public int WidthDp
        {
            get
            {
                return Android.App.Application.Context.Resources.Configuration.ScreenWidthDp;
            }
        }

        public int HeightPx
        {
            get
            {
                return Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels;
            }
        }

        public int WidthPx
        {
            get
            {
                return Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels;
            }
        }

        public float Density
        {
            get
            {
                return Android.App.Application.Context.Resources.DisplayMetrics.Density;
            }
        }

        public DisplayMetricsDensity DensityDpi
        {
            get
            {
                // Numeric cast, so the shared density enum must use Android's dpi values.
                return (DisplayMetricsDensity)Android.App.Application.Context.Resources.DisplayMetrics.DensityDpi;
            }
        }

        public double Xdpi
        {
            get
            {
                return Android.App.Application.Context.Resources.DisplayMetrics.Xdpi;
            }
        }

        public double Ydpi
        {
            get
            {
                return Android.App.Application.Context.Resources.DisplayMetrics.Ydpi;
            }
        }

        public Orientation Orientation
        {
            get
            {
                // Cast from Android's numeric configuration orientation; the setter compares the
                // same numbers.
                return (Orientation)Android.App.Application.Context.Resources.Configuration.Orientation;
            }
            set
            {

                // No request is made when the current orientation already matches. Otherwise
                // Portrait requests portrait on the Forms activity, and any other value requests
                // landscape.
                if ((int)Android.App.Application.Context.Resources.Configuration.Orientation == (int)value)
                    return;

                ((Activity)Xamarin.Forms.Forms.Context).RequestedOrientation = value == Orientation.Portrait ? Android.Content.PM.ScreenOrientation.Portrait : Android.Content.PM.ScreenOrientation.Landscape;
            }
        }

        public int[] GetLocationOnScreen(object obj)
        {
            // obj must be an Android ViewGroup; the filled array holds x at index 0 and y at index
            // 1, in screen coordinates.
            int[] position = new int[2];
            ((Android.Views.ViewGroup)obj).GetLocationOnScreen(position);
            return position;
        }

        public int[] GetLocationInWindow(object obj)
        {
            // Same as GetLocationOnScreen, but the coordinates are relative to the view's window.
            int[] position = new int[2];
            ((Android.Views.ViewGroup)obj).GetLocationInWindow(position);
            return position;
        }

        public override string ToString()
        {
            // Multi-line text with CRLF breaks and tab indents; dpi and density print with one
            // decimal, so a density of 3 shows as 3.0.
            return $"[\r\n" +
                           $"\t\t\t\tScreen: Height=({this.HeightDp} DP) / ({this.HeightPx} PX), \r\n" +
                           $"\t\t\t\tWidth=({this.WidthDp} DP) / ({this.WidthPx} PX), \r\n" +
                           $"\t\t\t\tXdpi={this.Xdpi:0.0}, \r\n" +
                           $"\t\t\t\tYdpi={this.Ydpi:0.0}, \r\n" +
                           $"\t\t\t\tDensity={this.Density:0.0}" +
                           $"]";
        }
    }
}
