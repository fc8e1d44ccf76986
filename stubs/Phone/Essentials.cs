// Stand-in for Xamarin.Essentials' Preferences, SecureStorage and Clipboard (the served package
// throws off-device). Preferences and secure storage are files in the phone's data folder, so they
// outlast a restart of the app.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    internal class KeyValueFile
    {
        private readonly string _name;

        internal KeyValueFile(string name)
        {
            _name = name;
        }

        private string FilePath
        {
            get { return Path.Combine(Handset.Current.DataFolder, _name); }
        }

        internal string Get(string key)
        {
            return Read().TryGetValue(key, out var value) ? value : null;
        }

        internal void Set(string key, string value)
        {
            var values = Read();
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        private Dictionary<string, string> Read()
        {
            lock (this)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }
    }

    public static class Preferences
    {
        private static readonly KeyValueFile Values = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Values.Get(key) ?? defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            var value = Values.Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public static void Set(string key, string value)
        {
            Values.Set(key, value);
        }

        public static void Set(string key, bool value)
        {
            Values.Set(key, value.ToString());
        }

        public static void Remove(string key)
        {
            Values.Set(key, null);
        }
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON in the phone's data folder here, unlike
        /// Xamarin.Essentials, which encrypts them with a key from the Android KeyStore.
        /// </summary>
        private static readonly KeyValueFile Values = new KeyValueFile("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Values.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            Values.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = Values.Get(key) != null;
            Values.Set(key, null);
            return had;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            // The text is only printed here; nothing holds it for a later read.
            Handset.Current.Print("clipboard: " + text);
            return Task.CompletedTask;
        }
    }
}
