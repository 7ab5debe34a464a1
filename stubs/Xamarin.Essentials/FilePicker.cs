// Stand-in for Xamarin.Essentials.FilePicker, PickOptions, FilePickerFileType and FileResult: the
// phone's document picker.
// Test hook: FilePicker.Queue(path[, contentType]) is the user picking that file; each PickAsync takes
// the next queued file, and with none queued the user has cancelled (null).
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        private static readonly Queue<FileResult> picks = new Queue<FileResult>();

        public static void Queue(string fullPath, string contentType = null)
        {
            lock (picks)
            {
                picks.Enqueue(new FileResult(fullPath, contentType));
            }
        }

        /// <summary>
        /// Options are ignored: the queued file comes back whatever its type, while the real picker
        /// offers only files of the given FileTypes.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            lock (picks)
            {
                return Task.FromResult(picks.Count > 0 ? picks.Dequeue() : null);
            }
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            FileTypes = fileTypes;
        }

        internal IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }

        /// <summary>The types given for the platform the app runs on.</summary>
        public IEnumerable<string> Value => FileTypes.TryGetValue(DeviceInfo.Platform, out var types) ? types : new string[0];
    }

    public class FileResult
    {
        public FileResult(string fullPath, string contentType = null)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = contentType ?? GuessContentType(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }

        /// <summary>
        /// Only .xlsx and .xls get a specific type here; Xamarin.Essentials finds one for other
        /// extensions too.
        /// </summary>
        private static string GuessContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xlsx":
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".xls":
                    return "application/vnd.ms-excel";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
