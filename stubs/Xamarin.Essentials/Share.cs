// Stand-in for Xamarin.Essentials.Share, ShareFileRequest and ShareFile: the phone's share sheet.
// The shared file is copied into a "shared" folder under LocalApplicationData.
// Test hook: Share.SharedFiles lists the copies in the order they were shared.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static List<string> SharedFiles { get; } = new List<string>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            string copy = Path.Combine(AppData.Folder("shared"), Path.GetFileName(request.File.FullPath));
            File.Copy(request.File.FullPath, copy, true);
            lock (SharedFiles)
            {
                SharedFiles.Add(copy);
            }
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
