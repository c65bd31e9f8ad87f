/*
 * Builds plain-text diagnostic reports: stack-frame listings for an exception, and a block of
 * device, display and app facts. ExpandedStackTrace and ExtractStackTraces both turn frame arrays
 * into text through StackFramesToString. That method walks indexes and fetches each frame through
 * GetFrame with a skip offset. ExtractStackTraces reads a non-public Exception field by
 * reflection, so its output depends on the runtime having that field. GetDeviceInfo creates the
 * Device, Display and AppInfo services directly and joins their values into one multi-line string;
 * no method keeps state between calls.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BatteryStatusXamarin.Droid.Services;
using Environment = System.Environment;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static partial class ExceptionHelper
    {
        public static string ExpandedStackTrace(Exception ex)
        {
            var str = "";

            // The trace is built from the exception's own frames, not the current call stack; the
            // header line counts them even when the frame array is empty.
            var stackTrace = new StackTrace(ex);
            var frames = stackTrace.GetFrames();
            str += $"frames: {stackTrace.FrameCount}{Environment.NewLine}";
            if (frames != null && frames.Count() > 0)
            {
                str += StackFramesToString(frames, 0);
                // Three line breaks separate this block from whatever the caller appends next.
                str += Environment.NewLine + Environment.NewLine + Environment.NewLine;
            }

            return str;
        }

        public static string ExtractStackTraces(Exception ex)
        {
            var str = "";
            var type = typeof(Exception);
            // The field is looked up by name among non-public instance fields; if the runtime's
            // Exception has no such field, the method returns an empty string with no header line.
            var captureField = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .FirstOrDefault(s => s.Name == "captured_traces");
            if (captureField != null)
            {
                var captureValue = captureField.GetValue(ex);
                if (captureValue != null)
                {
                    var stackTraces = (StackTrace[])captureValue;
                    if (stackTraces != null)
                    {
                        str += $"StackTraces: {stackTraces.Length}{Environment.NewLine}";
		                // Each captured trace gets its own frame-count line; its frame lines and
		                // one extra line break follow only when it has frames.
		                foreach (var stackTrace in stackTraces)
                        {
                            var frames = stackTrace.GetFrames();
                            str += $"frames: {stackTrace.FrameCount}{Environment.NewLine}";
                            if (frames != null && frames.Count() > 0)
                            {
                                str += StackFramesToString(frames, 0);
                                str += Environment.NewLine;
                            }
		                }
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// The frame at index + numMethodsToSkip, or null when that is outside the array.
        /// </summary>
        public static StackFrame GetFrame(int index, StackFrame[] frames, int numMethodsToSkip)
        {
            // Example: with 5 frames and a skip of 2, index 2 returns frames[4] and index 3
            // returns null, because 3 + 2 is not below the length 5.
            if(frames != null && index + numMethodsToSkip < frames.Count() && index >= 0)
                return frames[index + numMethodsToSkip];
            return null;
        }

        /// <summary>
        /// One line per frame from numMethodsToSkip on: method, file and line.
        /// </summary>
        public static string StackFramesToString(StackFrame[] frames, int numMethodsToSkip)
        {
            var str = "";
            // The bound Length - numMethodsToSkip keeps index + skip inside the array, so GetFrame
            // returns a frame on every pass here; a skip larger than the array runs no passes at
            // all.
            for (int i = 0; i < frames.Length - numMethodsToSkip; i++)
            {
                var frame = GetFrame(i, frames, numMethodsToSkip);
                var method = frame.GetMethod();
                // File name and line come from the frame; when it carries no source information
                // they print as blank and 0.
                str += $"  at {method?.DeclaringType?.FullName}.{method?.Name} ({frame.GetFileName()}:{frame.GetFileLineNumber()}){Environment.NewLine}";
            }
            return str;
        }

        public static string GetDeviceInfo()
        {
            string result = "";

            // Any exception while reading device values is swallowed and the method returns an
            // empty string; result is assigned only after the whole text is built, so partial text
            // is never returned.
            try
            {
                string gp = "";
                gp = "GP";

                Device dev = new Device();
                Display disp = new Display();
                AppInfo appInfo = new AppInfo();

                // Example: a 1080x1920 screen with density 3 gives "1080x1920 px", then the
                // configuration's dp size, then "d: 3", then the density enum's ToString text.
                var screen = $"{disp.WidthPx}x{disp.HeightPx} px, {disp.WidthDp}x{disp.HeightDp} dp, d: {disp.Density}, dd: {disp.DensityDpi.ToString()}";
                string objString = $"Manufacturer: {dev.Manufacturer}{Environment.NewLine}" +
                                   $"Model: {dev.Model}{Environment.NewLine}" +
                                   $"SDK version: {(int)dev.SdkVersion}{Environment.NewLine}" +
                                   $"Device: {dev.DeviceIndustrial}{Environment.NewLine}" +
                                   $"Brand: {dev.Brand}{Environment.NewLine}" +
                                   $"Board: {dev.Board}{Environment.NewLine}" +
                                   $"Display: {screen}{Environment.NewLine}" +
                                   $"App version: {appInfo.VersionName} ({appInfo.VersionCode}) {Environment.NewLine}" +
                                   $"Store: {gp} {Environment.NewLine}" +
                                   $"Locale: {dev.GetLocale()} {Environment.NewLine}";

                result = objString;
            }
            catch { }

            return result;
        }
    }
}
