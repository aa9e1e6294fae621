// Stand-in for UnityEngine.PlayerPrefs: kept in memory and written to a JSON file on every change
// ($PLAYERPREFS_FILE, default "prefs.json" in the working folder), read back at first use, so
// progress survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_file;

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null) Read();
                return s_values;
            }
        }

        static void Read()
        {
            var env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
            s_file = Path.GetFullPath(string.IsNullOrEmpty(env) ? "prefs.json" : env);
            s_values = new Dictionary<string, object>();
            if (!File.Exists(s_file)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(s_file));
                foreach (var p in doc.RootElement.EnumerateObject())
                    s_values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : (object)p.Value.GetString();
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                Debug.LogWarning("PlayerPrefs: unreadable " + s_file + ": " + e.Message);
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            using var stream = File.Create(s_file);
            using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
            w.WriteStartObject();
            foreach (var kv in s_values)
                if (kv.Value is int i) w.WriteNumber(kv.Key, i); else w.WriteString(kv.Key, (string)kv.Value);
            w.WriteEndObject();
        }

        // Forgets the in-memory values: the next use reads the file again (a restart, for tests).
        internal static void Forget() => s_values = null;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        /// <summary>
        /// Each change rewrites the whole file at once, whereas Unity holds PlayerPrefs changes in
        /// memory until PlayerPrefs.Save or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Write(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
        public static void DeleteAll() { Values.Clear(); Write(); }
    }
}
