/*
 * Describes the screen to shared code: size in dp and in pixels, density, per-axis dpi and
 * orientation, plus where a view sits on screen or in its window.
 */
namespace BatteryStatusXamarin.Services
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2,
        /// <summary>
        /// Any is 0, so an Orientation left at its default value reads as Any.
        /// </summary>
        Any = 0,
    }

    public interface IDisplay
    {
        int HeightDp { get; }
        int WidthDp { get; }
        int HeightPx { get; }
        int WidthPx { get; }
        float Density { get; }
        DisplayMetricsDensity DensityDpi { get; }
        double Xdpi { get; }
        double Ydpi { get; }

        Orientation Orientation { get; set; }

        /// <summary>
        /// Returns the screen position of the given view in pixels.
        /// </summary>
        int[] GetLocationOnScreen(object obj);
        int[] GetLocationInWindow(object obj);
    }
}
