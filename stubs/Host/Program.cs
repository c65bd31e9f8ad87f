// The device's part on a machine without Android: sets the battery, starts the app as Android does and prints the page on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using BatteryStatusXamarin.Droid;
using Xamarin.Forms;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Start(args);
            foreach (var line in Screen())
                Console.WriteLine(line);
            return 0;
        }

        /// <summary>Options: --level 0..100, --plugged none|ac|usb|wireless, --status charging|discharging|full|notcharging|unknown.</summary>
        public static void Start(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1].ToLowerInvariant();

            var plugged = new[] { "none", "ac", "usb", "", "wireless" }.ToList().IndexOf(Option(options, "plugged", "none"));
            var status = new[] { "", "unknown", "charging", "discharging", "notcharging", "full" }.ToList()
                .IndexOf(Option(options, "status", plugged > 0 ? "charging" : "discharging"));
            DeviceState.SetBattery(level: int.Parse(Option(options, "level", "80")), plugged: plugged, status: status);

            // The app keeps its database and files in the Personal folder, which a device always has.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

            new DroidApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            DeviceState.Launch(typeof(MainActivity));
            DeviceState.RunUntilIdle();
        }

        static string Option(Dictionary<string, string> options, string name, string defaultValue)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : defaultValue;
        }

        /// <summary>The page on top, its type and the text of each visible label and button.</summary>
        public static List<string> Screen()
        {
            var lines = new List<string>();
            DeviceState.RunUntilIdle();
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = Top();
                lines.Add("[screen] " + page.GetType().FullName);
                Texts(page, lines);
            });
            DeviceState.RunUntilIdle();
            return lines;
        }

        /// <summary>The page on screen: the last modal page, else the main page.</summary>
        public static Page Top()
        {
            var app = Xamarin.Forms.Application.Current;
            return app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
        }

        static void Texts(Element element, List<string> lines)
        {
            var visual = element as VisualElement;
            if (visual != null && !visual.IsVisible)
                return;
            var text = (element as Label)?.Text ?? (element as Button)?.Text;
            if (!string.IsNullOrWhiteSpace(text))
                lines.Add("  " + text.Replace("\n", " "));
            foreach (var child in ((IElementController)element).LogicalChildren)
                Texts(child, lines);
        }
    }
}
