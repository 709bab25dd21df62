// Stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Small saved settings: a key/value map read from "PlayerPrefs.json" in persistentDataPath on first use and
    /// written back by Save.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly object sync = new object();
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values.ContainsKey(key);
            }
        }

        public static string GetString(string key)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out var v) ? v : string.Empty;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Values[key] = value;
            }
        }

        /// <summary>Writes the values to the file if any were read or set (done on quit, as Unity does).</summary>
        internal static void SaveIfUsed()
        {
            if (values != null)
            {
                Save();
            }
        }

        /// <summary>Writes the values to the file.</summary>
        public static void Save()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }

    /// <summary>Converts objects to and from JSON (public fields and properties).</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
