// Stand-in for Plugin.Settings' CrossSettings and ISettings (Xam.Plugins.Settings library, 2.x API): the app's
// settings, kept as key/value pairs in one JSON file (settings.json) under the phone's data folder.
using System.IO;
using MineTra.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only reading and writing are offered in this stub. The plugin's ISettings also has Remove
    /// and Clear, and each of its calls can take a settings file name.
    /// </summary>
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new JsonFileSettings();

        private sealed class JsonFileSettings : ISettings
        {
            private static readonly object m_Lock = new object();

            private static string FilePath => Path.Combine(Phone.DataFolder, "settings.json");

            public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
            {
                lock (m_Lock)
                {
                    JToken value;
                    if (!Load().TryGetValue(key, out value))
                        return defaultValue;
                    return value.ToObject<T>();
                }
            }

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                lock (m_Lock)
                {
                    var settings = Load();
                    settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                    File.WriteAllText(FilePath, settings.ToString(Formatting.Indented));
                    return true;
                }
            }

            private static JObject Load()
            {
                var path = FilePath;
                if (!File.Exists(path))
                    return new JObject();
                var text = File.ReadAllText(path);
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }
    }
}
