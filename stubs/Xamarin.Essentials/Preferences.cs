// Stand-in for Xamarin.Essentials Preferences: key/value strings kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();
        static Dictionary<string, string> values;
        static string filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Prepare_v2", "preferences.json");

        /// <summary>
        /// Setting the path drops the cached values, so the next read loads the new file. The real
        /// Preferences has no such property and keeps values in the platform's own store rather
        /// than a JSON file.
        /// </summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                lock (gate)
                {
                    filePath = value;
                    values = null;
                }
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Get(key, (string)null), out var v) ? v : defaultValue;

        public static void Set(string key, int value) => Set(key, value.ToString());

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                if (value == null)
                    Load().Remove(key);
                else
                    Load()[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Load() =>
            values ?? (values = File.Exists(filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>());
    }
}
