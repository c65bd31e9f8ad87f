using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using BatteryStatusXamarin.Droid.Helpers;
using Shared.Helpers;
using Xamarin.Forms;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// The app started once in the test process, as the host starts it, with HOME at a fresh folder
    /// (the app keeps its database in $HOME/Documents). Tests drive it as the device and the user do.
    /// </summary>
    static class StartedApp
    {
        static bool _started;

        static StartedApp()
        {
            var home = Path.Combine(Path.GetTempPath(), "bs-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }

        /// <summary>Sets HOME only: for tests of parts that need the database but not the running app.</summary>
        public static void UseHome() { }

        public static void Start()
        {
            if (_started)
            {
                // Tests of the shared parts point the database and the log elsewhere: back to the app's own.
                DbHelper.Connection = DbConnection.Connection;
                LogHelper.LoadWholeLog().Wait();
                return;
            }
            _started = true;
            Host.Program.Start(new string[0]);
        }

        /// <summary>Runs the action on the main thread, as a tap does, and lets the app settle.</summary>
        public static void Run(Action action)
        {
            Start();
            Device.BeginInvokeOnMainThread(action);
            DeviceState.RunUntilIdle();
        }

        public static List<string> Screen()
        {
            Start();
            return Host.Program.Screen();
        }

        public static Page Top() => Host.Program.Top();

        /// <summary>The element and every element below it, parents first.</summary>
        public static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>Back on the device. After a page is closed the app re-selects its drawer item 100 ms later: that is let pass.</summary>
        public static void Back()
        {
            Run(() => DeviceState.Foreground.OnBackPressed());
            Thread.Sleep(150);
            DeviceState.RunUntilIdle();
        }

        /// <summary>The general settings that time left and the level colours rest on, at their defaults.</summary>
        public static void DefaultSettings()
        {
            var settings = BatteryStatusXamarin.App.Locator.SettingsGeneral;
            settings.TimeLeftFormatSelectedIndex = 0;
            settings.TimeLeftDataSourceSelectedIndex = 0;
            settings.ReferenceLevelMin = 0;
            settings.ReferenceLevelMax = 100;
            settings.BatteryLevelThresholdHigh = 70;
            settings.BatteryLevelThresholdMedium = 35;
            settings.TemperatureScaleSelectedIndex = 0;
        }

        /// <summary>Lets the app run until done holds, 5 seconds at most.</summary>
        public static void WaitFor(Func<bool> done)
        {
            for (var clock = Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < 5000;)
            {
                Thread.Sleep(50);
                Run(() => { });
            }
        }
    }
}
