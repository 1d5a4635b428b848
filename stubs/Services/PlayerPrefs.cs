// Stand-in for Unity's PlayerPrefs: key/values kept in memory and saved to one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static string file;
        private static Dictionary<string, JsonElement> values;

        /// <summary>Folder from GAME_DATA, else .game-data/ in the current folder.</summary>
        private static string FilePath
        {
            get
            {
                if (file == null)
                {
                    string dir = Environment.GetEnvironmentVariable("GAME_DATA");
                    if (string.IsNullOrEmpty(dir)) dir = ".game-data";
                    file = Path.Combine(dir, "playerprefs.json");
                }
                return file;
            }
        }

        internal static void UseFile(string path)
        {
            lock (gate) { file = path; values = null; }
        }

        internal static void ResetForRun()
        {
            lock (gate) values = null;
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        private static void Set<T>(string key, T value)
        {
            // Changes stay in memory until Save is called, and this stub never writes them on its
            // own, unlike Unity, which also saves them when the application quits.
            lock (gate) Values[key] = JsonSerializer.SerializeToElement(value);
        }

        private static T Get<T>(string key, T defaultValue, JsonValueKind kind, Func<JsonElement, T> read)
        {
            lock (gate)
                return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == kind ? read(e) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, JsonValueKind.String, e => e.GetString()); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue, JsonValueKind.Number, e => e.TryGetInt32(out int i) ? i : defaultValue); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { lock (gate) Values.Remove(key); }

        public static void Save()
        {
            lock (gate)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                Directory.CreateDirectory(dir);
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(Values));
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
