/*
 * Reads INI-style key = value text into one case-insensitive StringDictionary, in which a later
 * assignment to a key replaces an earlier one. The text can come from a file, a bundled Unity
 * TextAsset (optionally decrypted) or a string. All three entry points end in Parse, which skips
 * blank and comment lines and logs, rather than throws, on malformed lines or read errors.
 * GetValue returns the stored text or the caller's default.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Security;
using Debug = UnityEngine.Debug;

namespace Sydenor.Backend.Settings
{
    public class ConfigReader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly StringDictionary values = new StringDictionary();

        /// <summary>
        /// Follows the logger's debug level, so file and resource contents are dumped only when
        /// debug logging is on.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled;

        public void ParseFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var fileInfo = new FileInfo(filePath);
            // A missing file is ignored silently, whereas a failure while reading is logged.
            if (!fileInfo.Exists)
            {
                return;
            }

            try
            {
                if (Debug)
                {
                    // For this log, the file is read a second time.
                    Log.Debug("Custom config file \"" + filePath + "\":\n" + File.ReadAllText(filePath));
                }

                using (var reader = new StreamReader(filePath, Encoding.UTF8))
                {
                    Parse(reader, filePath);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error opening file: " + filePath);
            }
        }

        public void ParseResourceFile(string filePath, string context, bool decrypt = false)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                // A missing asset gives null through ?., and empty or whitespace-only text stops
                // here before any decryption.
                var str = UnityEngine.Resources.Load<UnityEngine.TextAsset>(filePath)?.text;
                if (string.IsNullOrWhiteSpace(str))
                {
                    return;
                }

                if (decrypt)
                {
                    str = SimpleCryptor.DecryptAscii(str);
                }

                if (Debug)
                {
                    // When the text was decrypted, only the resource name is logged, never its
                    // contents.
                    Log.Debug(decrypt
                        ? "Custom resources config file \"" + filePath + "\" loaded"
                        : "Custom resources config file \"" + filePath + "\":\n" + str);
                }

                ParseString(str, context);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error opening file from resources: " + filePath);
            }
        }

        /// <summary>
        ///     Synchronous operation
        /// </summary>
        public void ParseString(string str, string context)
        {
            // Null, empty and whitespace-only input adds nothing and is not logged.
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            using (TextReader reader = new StringReader(str))
            {
                Parse(reader, context);
            }
        }

        /// <summary>
        ///     Synchronous operation
        /// </summary>
        private void Parse(TextReader reader, string context)
        {
            try
            {
                string line;
                var lineIndex = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every line is counted, including blanks and comments, so warnings point at
                    // the 1-based physical line.
                    lineIndex++;

                    // Comment markers count only in the first column; a line with spaces before
                    // the ; is parsed as a setting.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }

                    // The line splits at the first = only, so "GaUrl = a?x=1&y=2" gives key GaUrl
                    // and value "a?x=1&y=2". A value of -1 (no =) or 0 (= in first column) is
                    // rejected.
                    var i = line.IndexOf("=", StringComparison.Ordinal);
                    if (i <= 0)
                    {
                        Log.Warn("config line has no = char, file: " + context + ":" + lineIndex);
                        continue;
                    }

                    var configKey = line.Substring(0, i).Trim();
                    var configValue = line.Substring(i + 1).Trim();

                    // This catches keys made only of spaces, such as "   = x", which pass the
                    // position check above.
                    if (string.IsNullOrWhiteSpace(configKey))
                    {
                        Log.Warn("config line has empty key, file: " + context + ":" + lineIndex);
                        continue;
                    }

                    // StringDictionary compares keys case-insensitively and overwrites repeats, so
                    // the last line or source parsed for a key wins.
                    values[configKey] = configValue;
                }
            }
            catch (Exception exception)
            {
                // A read failure ends this source, but lines stored before it are kept.
                Log.Error(exception, "Error parsing file: " + context);
            }
        }

        public string GetValue(string key, string defaultValue = null)
        {
            // A line such as "Key =" stores an empty string, which is returned instead of
            // defaultValue. A null key makes ContainsKey throw ArgumentNullException.
            if (!values.ContainsKey(key))
            {
                return defaultValue;
            }

            return values[key];
        }

        public void Clear()
        {
            values.Clear();
        }
    }
}
