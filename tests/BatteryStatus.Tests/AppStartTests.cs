/*
 * Runs the Host program in its own dotnet process, with HOME pointed at a throwaway folder whose
 * Documents/Database.db3 is first seeded with a battery log, and checks the lines the host prints.
 * Both runs use the same HOME, so they read the same database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Shared.Model;
using Shared.Resources;
using SQLite;
using Xunit;

namespace BatteryStatus.Tests
{
    /// <summary>
    /// Starts the program as a user does, through the host, in a process of its own with its own HOME.
    /// </summary>
    public class AppStartTests
    {
        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a host that fills the pipe
        /// cannot stall. The Host.dll path is quoted, but the extra arguments are joined with plain
        /// spaces, so none of them may contain a space.
        /// </summary>
        static string[] RunHost(string home, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + string.Join(" ", args))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["HOME"] = home;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                // Splitting on '\n' and trimming also removes a trailing '\r', so Assert.Contains
                // can compare whole lines.
                return output.Split('\n').Select(line => line.Trim()).ToArray();
            }
        }

        [Fact]
        public void DashboardShowsTheBatteryAndTheTimeLeftItsLogImplies()
        {
            // On battery: 76 % two hours ago, falling 1 % every 10 minutes to 64 % now.
            var home = Path.Combine(Path.GetTempPath(), "bs-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            using (var db = new SQLiteConnection(Path.Combine(home, "Documents", "Database.db3"), true))
            {
                db.CreateTable<LogItem>();
                var now = DateTime.UtcNow;
                // Thirteen rows: i = 0 is 76 % at 120 minutes ago and i = 12 is 64 % now. That is
                // a fall of 12 % in two hours, or 6 % an hour.
                for (int i = 0; i <= 12; i++)
                    db.Insert(new LogItem { Time = now.AddMinutes(-120 + 10 * i), Percent = 76 - i, ChargingState = 0 });
            }

            var screen = RunHost(home, "--level", "64", "--plugged", "none");

            Assert.Contains("[screen] BatteryStatusXamarin.Pages.MainPage", screen);
            Assert.Contains("64%", screen);
            Assert.Contains(AppResources.StatsTimeLeft, screen);
            // At 64 % and 6 % an hour, 64 / 6 = 10.67 h, shown as 10 h 40 min with a non-breaking
            // space between each number and its unit.
            Assert.Contains("10\u00A0" + AppResources.Hour3 + AppResources.Comma + "40\u00A0" + AppResources.Minute3, screen);

            screen = RunHost(home, "--level", "65", "--plugged", "ac");
            Assert.Contains("65%", screen);
            Assert.Contains(AppResources.StatsTimeToFullCharge, screen);
        }
    }
}
