// Stand-in for Xamarin.Insights: keeps the reports and tracked events it is given in memory; nothing is sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin
{
    public static class Insights
    {
        public enum Severity { Warning, Error, Critical }

        /// <summary>What Report was given, in order.</summary>
        public static List<(Exception Exception, IDictionary<string, string> ExtraData, Severity Severity)> Reports { get; } =
            new List<(Exception, IDictionary<string, string>, Severity)>();

        /// <summary>What Track was given, in order.</summary>
        public static List<(string Identifier, IDictionary<string, string> Table)> Tracks { get; } =
            new List<(string, IDictionary<string, string>)>();

        public static bool IsInitialized { get; private set; }
        public static bool DisableExceptionCatching { get; set; }

        /// <summary>Nothing is kept between runs, so no crash report is ever pending.</summary>
        public static event EventHandler<bool> HasPendingCrashReport;

        public static void Initialize(string apiKey, Context appContext, bool blockOnStartupCrashes = true) => IsInitialized = true;

        public static void Report(Exception exception, string key, string value, Severity warningLevel = Severity.Warning) =>
            Report(exception, new Dictionary<string, string> { { key, value } }, warningLevel);

        public static void Report(Exception exception, IDictionary<string, string> extraData, Severity warningLevel = Severity.Warning) =>
            Reports.Add((exception, extraData, warningLevel));

        public static void Track(string trackIdentifier, IDictionary<string, string> table = null) => Tracks.Add((trackIdentifier, table));

        public static Task Save() => Task.CompletedTask;

        public static Task PurgePendingCrashReports() => Task.CompletedTask;
    }
}
