using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PeldaRia.Utils;
using PeldaRia.Utils.Security;
using UnityEngine;

namespace Sydenor.Backend.Settings
{
    /// <summary>
    /// Reads the app's "Key = Value" configuration, one entry a line; blank lines and lines
    /// starting with '#', ';' or '[' are skipped. Each parsed source overwrites the keys it holds,
    /// so sources parsed later win. Keys are case-sensitive.
    /// </summary>
    public class ConfigParser
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly object sync = new object();

        /// <summary>
        /// Parses configuration text; null or empty text adds nothing.
        /// </summary>
        /// <param name="content">The text.</param>
        /// <param name="sourceName">Name of the source, for diagnostics.</param>
        public void ParseString(string content, string sourceName)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            using (var reader = new StringReader(content))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == ';' || line[0] == '[')
                    {
                        continue;
                    }
                    var separator = line.IndexOf('=');
                    if (separator <= 0)
                    {
                        continue;
                    }
                    var key = line.Substring(0, separator).Trim();
                    var value = line.Substring(separator + 1).Trim();
                    lock (sync)
                    {
                        values[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a file; a missing file adds nothing.
        /// </summary>
        public void ParseFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            ParseString(File.ReadAllText(path), path);
        }

        /// <summary>
        /// Parses a text resource bundled with the app; with decrypt, the resource is stored
        /// encrypted and is decrypted first (text that cannot be decrypted adds nothing).
        /// </summary>
        public void ParseResourceFile(string resourceName, string sourceName, bool decrypt = false)
        {
            var asset = Resources.Load<TextAsset>(resourceName);
            if (asset == null)
            {
                return;
            }
            var text = decrypt ? SimpleCryptor.DecryptAscii(asset.text) : asset.text;
            ParseString(text, sourceName);
        }

        /// <summary>
        /// The value of a key; null when it is not set.
        /// </summary>
        public string GetValue(string key)
        {
            lock (sync)
            {
                return values.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// "true" in any letter case is true; anything else, or no value, is false.
        /// </summary>
        public bool GetBoolValue(string key)
        {
            return bool.TryParse(GetValue(key), out var result) && result;
        }

        public int GetIntValue(string key, int defaultValue = 0)
        {
            return int.TryParse(GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)
                ? result
                : defaultValue;
        }

        /// <summary>
        /// Reads a number with a dot as decimal separator.
        /// </summary>
        public double GetDoubleValue(string key, double defaultValue)
        {
            return double.TryParse(GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                ? result
                : defaultValue;
        }

        /// <summary>
        /// An enum value by name, any letter case; null when unset or not a name of the enum.
        /// </summary>
        public T? GetEnum<T>(string key) where T : struct, Enum
        {
            return EnumUtils<T>.TryConvert(GetValue(key), out var result, true) ? result : (T?)null;
        }

        /// <summary>
        /// A comma-separated list of enum names; a name the enum lacks becomes unknownValue. An
        /// unset key or empty value gives null.
        /// </summary>
        public SortedSet<T> GetSortedSet<T>(string key, T unknownValue) where T : struct, Enum
        {
            var value = GetValue(key);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            var result = new SortedSet<T>();
            foreach (var name in value.Split(','))
            {
                var trimmed = name.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }
                result.Add(EnumUtils<T>.TryConvert(trimmed, out var item, true) ? item : unknownValue);
            }
            return result;
        }

        /// <summary>
        /// Removes every value.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                values.Clear();
            }
        }
    }
}
