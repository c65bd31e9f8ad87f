/*
 * Saves, appends and asynchronously loads text by file name, with an optional count on loads, and
 * opens named assets as streams.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace BatteryStatusXamarin.Services
{
    public interface IFileOperations
    {
        void SaveText(string filename, string text);

        void AppendText(string filename, string text);

        Task<string> LoadText(string filename, Int32 count = 0);

        Stream OpenAsset(string name);
    }
}
