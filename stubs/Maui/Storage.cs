// Stand-in for Microsoft.Maui.Storage (MAUI Essentials) on the Linux desktop, where the package
// has no implementation. Preferences and SecureStorage keep their values in one JSON file under
// the user's local application data folder, so they outlive the process. Nothing is encrypted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Maui.Storage
{
    internal static class Store
    {
        private static readonly object sync = new();

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "App",
            "settings.json");

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new();
        }

        public static string? Get(string key)
        {
            lock (sync)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        public static void Set(string key, string value)
        {
            lock (sync)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Store.Get(key), out bool value) ? value : defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
    }

    /// <summary>
    /// This stub reads and writes the same key map and file as Preferences, so a key set through
    /// either is seen by the other. In MAUI, SecureStorage is a store separate from Preferences.
    /// </summary>
    public static class SecureStorage
    {
        public static Task<string?> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
