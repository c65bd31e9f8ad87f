/*
 * Exposes the app's version code, version name and package name, and reports named traits and
 * exceptions tagged with a place.
 */
using System;

namespace BatteryStatusXamarin.Services
{
    public interface IAppInfo
    {
        int VersionCode { get; }
        string VersionName { get; }
        string PackageName { get; }
        void Trait(string name);
        void ExceptionReport(Exception ex, string place);
    }
}
