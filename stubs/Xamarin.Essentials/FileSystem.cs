// Stand-in for Xamarin.Essentials.FileSystem: the app's cache folder, a "cache" folder under
// LocalApplicationData.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => AppData.Folder("cache");
    }
}
