// Stand-in for Xamarin.Essentials.Preferences (the served netstandard build throws): the values are
// kept in a JSON file, XF_BRILERIX_PREFS if set, else preferences.json in the local app data folder.
// As on Android, a double is stored as invariant text, and setting null removes the key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every call reads the whole JSON file again and every Set rewrites it, under one lock,
    /// whereas Xamarin.Essentials on Android goes through SharedPreferences.
    /// </summary>
    public static class Preferences
    {
        static readonly object _locker = new object();

        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS");
                if (!string.IsNullOrEmpty(path))
                    return path;
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(folder))
                    folder = Path.GetTempPath();
                return Path.Combine(folder, "XF_BrileRix", "preferences.json");
            }
        }

        public static bool ContainsKey(string key) => Read().ContainsKey(key);

        public static string Get(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static double Get(string key, double defaultValue) =>
            Read().TryGetValue(key, out var value) && double.TryParse(value, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var result)
                ? result
                : defaultValue;

        public static void Set(string key, string value)
        {
            lock (_locker)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        static Dictionary<string, string> Read()
        {
            lock (_locker)
            {
                var path = FilePath;
                if (!File.Exists(path))
                    return new Dictionary<string, string>();
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
            }
        }
    }
}
