// Stands in for Unity's UnityEngine.PlayerPrefs, kept as JSON in PlayerPrefs.json under the host's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _prefs;

        static string File => Path.Combine(EngineHost.DataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs =>
            _prefs ??= System.IO.File.Exists(File)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, object>();

        static object Get(string key) { lock (Prefs) return Prefs.TryGetValue(key, out var v) ? v : null; }

        static void Put(string key, object value)
        {
            lock (Prefs)
            {
                if (value == null) Prefs.Remove(key);
                else Prefs[key] = value;
                // Each change is written to the file at once, where Unity keeps changes in memory
                // until Save is called or the player quits.
                Save();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key) is long l ? (int)l : Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is double d ? (float)d : Get(key) is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) as string ?? defaultValue;
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value ?? "");
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) => Put(key, null);

        public static void DeleteAll()
        {
            lock (Prefs)
            {
                Prefs.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (Prefs)
            {
                Directory.CreateDirectory(EngineHost.DataPath);
                System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
            }
        }
    }
}
