/*
 * Saves, appends, loads and deletes text files in the app's personal folder, and opens bundled
 * assets. Each file method joins the given name to that folder, so names are relative to it.
 * LoadText retries on sharing violations and returns an empty string when reading fails in any
 * other IO way.
 */
using BatteryStatusXamarin.Services;
using System;
using System.IO;
using Xamarin.Forms;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(BatteryStatusXamarin.Droid.Services.FileOperations))]

namespace BatteryStatusXamarin.Droid.Services
{
	public class FileOperations : IFileOperations
	{
		public void SaveText(string filename, string text)
		{
			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var path = Path.Combine(documentsPath, filename);
			// Overwrites any existing file of that name.
			File.WriteAllText(path, text);
		}

		public void AppendText(string filename, string text)
		{
			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var path = Path.Combine(documentsPath, filename);
            File.AppendAllText(path, text);
		}

		public async Task<string> LoadText(string filename, int count = 0)
		{
			string text;
			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var path = Path.Combine(documentsPath, filename);

            string error = "";
            try 
            {
                text = File.ReadAllText(path);
                return text;
			}
            catch (IOException e)
            {
                error = e.Message;
            }

            // Retries only when the IOException message mentions a sharing violation: it waits 20
            // ms each time, for up to 5 retries. Calls run with count 0 to 5, and a failure at
            // count 5 yields an empty string. Other IOExceptions, a missing file included, give an
            // empty string, and non-IO exceptions propagate.
            if (error.ToLower().Contains("sharing violation on path") && count < 5)
            {
                await Task.Delay(20);
                return await LoadText(filename, count+1);
            }
            
            text = string.Empty;
            return text;
        }

		public Stream OpenAsset(string name)
		{
			Xamarin.Forms.Forms.Context.Assets.List(string.Empty);
            // The name is a path inside the assets folder; the caller owns the returned stream and
            // must dispose it.
            return Xamarin.Forms.Forms.Context.Assets.Open(name);
		}

        public void DeleteFile(string filename)
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, filename);
            // File.Delete does not throw when the file is absent.
            File.Delete(path);
        }
    }
}
