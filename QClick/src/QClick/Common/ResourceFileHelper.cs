using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace QClick.Common
{
    /// <summary>
    /// JSON and log files in the app's folder (AppPaths). One lock serialises the writes, since
    /// callers save from fire-and-forget tasks; the file work does not wait for the UI thread.
    /// </summary>
    public static class ResourceFileHelper
    {
        private static readonly SemaphoreSlim _lock = new(1, 1);

        /// <summary>
        /// Returns default(T) when the file is missing or does not parse.
        /// </summary>
        public static async Task<T> ReadJsonFromFile<T>(string fileName)
        {
            var path = Path.Combine(AppPaths.GetAppConfigDirectory(), fileName);
            if (!File.Exists(path))
                return default;
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                return JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(path).ConfigureAwait(false));
            }
            catch (Exception)
            {
                return default;
            }
            finally
            {
                _lock.Release();
            }
        }

        public static Task SaveJsonToFile(object data, string fileName)
        {
            return SaveJsonToFile(data, AppPaths.GetAppConfigDirectory(), fileName);
        }

        public static async Task SaveJsonToFile(object data, string folder, string fileName)
        {
            Directory.CreateDirectory(folder);
            var json = JsonConvert.SerializeObject(data, Formatting.Indented);
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                await File.WriteAllTextAsync(Path.Combine(folder, fileName), json).ConfigureAwait(false);
            }
            finally
            {
                _lock.Release();
            }
        }

        public static async Task AppendLogsAsync(string message)
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                await File.AppendAllTextAsync(Path.Combine(AppPaths.GetAppConfigDirectory(), "logs.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}").ConfigureAwait(false);
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
