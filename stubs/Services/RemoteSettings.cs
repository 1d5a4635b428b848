// Stand-in for Unity Remote Settings: key/values read from a JSON file instead of the server.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values come from the JSON file given to UseFile, read on the first get and kept until
    /// UseFile, ForceUpdate or ResetForRun clears them, and a missing file gives every getter its
    /// default; Unity fetches them from its server instead.
    /// </summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        /// <summary>Raised on the first frame after the first handler subscribes, and after each ForceUpdate.</summary>
        public static event UpdatedEventHandler Updated;

        private static readonly object gate = new object();
        private static string file;
        private static Dictionary<string, JsonElement> values;
        private static bool raised;

        internal static void UseFile(string path)
        {
            lock (gate) { file = path; values = null; }
        }

        internal static void ResetForRun()
        {
            lock (gate) { values = null; raised = false; }
            Updated = null;
        }

        /// <summary>Reads the file again and raises Updated on the next frame.</summary>
        public static void ForceUpdate()
        {
            lock (gate) { values = null; raised = false; }
        }

        internal static void OnFrame()
        {
            UpdatedEventHandler handlers = Updated;
            if (raised || handlers == null) return;
            raised = true;
            handlers();
        }

        private static bool TryGet(string key, out JsonElement value)
        {
            lock (gate)
            {
                if (values == null)
                {
                    values = file != null && File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                        : new Dictionary<string, JsonElement>();
                }
                return values.TryGetValue(key, out value);
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            if (!TryGet(key, out JsonElement e)) return defaultValue;
            if (e.ValueKind == JsonValueKind.True) return true;
            if (e.ValueKind == JsonValueKind.False) return false;
            return defaultValue;
        }

        /// <summary>An object or array value is returned as its JSON text.</summary>
        public static string GetString(string key, string defaultValue = "")
        {
            if (!TryGet(key, out JsonElement e)) return defaultValue;
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Object:
                case JsonValueKind.Array: return e.GetRawText();
                default: return defaultValue;
            }
        }
    }
}
