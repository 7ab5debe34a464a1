// Stand-in for Xamarin.Essentials.Preferences: key/value settings kept in a JSON file under
// LocalApplicationData, read from disk on first use and saved on every write.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string FileName = "preferences.json";

        private static readonly object sync = new object();
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        public static int Get(string key, int defaultValue)
        {
            string text = Read(key);
            return text == null ? defaultValue : int.Parse(text, CultureInfo.InvariantCulture);
        }

        public static bool Get(string key, bool defaultValue)
        {
            string text = Read(key);
            return text == null ? defaultValue : bool.Parse(text);
        }

        public static string Get(string key, string defaultValue)
        {
            string text = Read(key);
            return text ?? defaultValue;
        }

        // DateTime is kept as ToBinary, so the ticks and the Kind come back exactly.
        public static DateTime Get(string key, DateTime defaultValue)
        {
            string text = Read(key);
            return text == null ? defaultValue : DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
        }

        public static void Set(string key, int value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        // A null string removes the key, so the next Get returns its default.
        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, DateTime value)
        {
            Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
        }

        // Forgets every setting, as a fresh install does (tests start from here).
        public static void Clear()
        {
            lock (sync)
            {
                Load();
                values.Clear();
                File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        private static string Read(string key)
        {
            lock (sync)
            {
                Load();
                string text;
                return values.TryGetValue(key, out text) ? text : null;
            }
        }

        private static void Write(string key, string text)
        {
            lock (sync)
            {
                Load();
                if (text == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = text;
                }
                File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        // Reads the file once per process, and again if the data folder has changed since
        // (a test that points XDG_DATA_HOME elsewhere gets that folder's preferences).
        private static void Load()
        {
            string path = Path.Combine(AppData.Folder(string.Empty), FileName);
            if (values != null && path == loadedFrom)
            {
                return;
            }
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
            loadedFrom = path;
        }
    }
}
