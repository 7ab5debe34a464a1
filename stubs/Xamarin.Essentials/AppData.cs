// Stand-in helper for Xamarin.Essentials: the phone's app data folder, here under LocalApplicationData.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class AppData
    {
        // The folder name under LocalApplicationData, created on demand; an empty name gives the root.
        public static string Folder(string name)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
