/*
 * Reads one named translation resource, either the default or a given language, as a flat JSON
 * object that maps keys to strings. Paths are built under the I18n directory, with a language
 * subdirectory for localized files. A copy in the storage manager takes precedence when it is
 * present and readable. Keys that copy lacks are filled from the Unity Resources asset with the
 * same path, and without a storage copy the asset alone is used. Either source yields null when it
 * is absent or does not parse.
 */
using System;
using System.Linq;
using PeldaRia.Utils;
using Sydenor.Backend.Storage;
using fastJSON;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.Translation
{
    public class I18nResourceReader
    {   
        private const string ResourceDir = "I18n";

        private readonly IStorageManager storeManager;
        private readonly string name;

        public I18nResourceReader(string name, IStorageManager storeManager = null)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            this.storeManager = storeManager;
        }
        
        /// <summary>
        /// Non-string values such as nested objects or numbers are logged and dropped, so the
        /// result holds only string entries; a parse failure or a root that is not an object
        /// returns null.
        /// </summary>
        public static Dictionary<string, string> Parse(string str, string name)
        {
            Dictionary<string, object> res = null;
            try
            {
                res = JSON.Parse(str) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                I18nUtils.LogError($"Failed to parse resource: {name}, error: {e.Message}");
            }

            if (res == null)
            {
                return null;
            }

            var dict = new Dictionary<string, string>();
            foreach (var pair in res)
            {
                if (pair.Value is string s)
                {
                    dict.Add(pair.Key, s);
                    continue;
                }

                I18nUtils.LogError($"Value cannot be object - use of nested objects forbidden: {pair.Key}");
            }

            return dict;
        }
        
        public static string BuildRelativeLangPath(string lang = null)
        {
            // A null or empty lang gives "I18n"; "de" gives "I18n" and "de" joined with the
            // platform's path separator.
            return string.IsNullOrEmpty(lang) ? ResourceDir : Path.Combine(ResourceDir, lang);
        }

        public Dictionary<string, string> LoadLocalized(string lang)
        {
            var relativePath = Path.Combine(BuildRelativeLangPath(lang), name);
            return LoadInternal(relativePath);
        }

        public Dictionary<string, string> LoadDefault()
        {
            var relativePath = Path.Combine(BuildRelativeLangPath(null), name);
            return LoadInternal(relativePath);
        }

        private Dictionary<string, string> LoadInternal(string relativePath)
        {
            var resource = LoadStorage(relativePath);
            if (resource == null)
            {
                return LoadResource(relativePath);
            }
            
            var resFallBack = LoadResource(relativePath);
            // Storage entries win on shared keys: storage {a:"1"} and asset {a:"2", b:"3"} merge
            // into {a:"1", b:"3"}.
            resFallBack?.Keys.Except(resource.Keys).ForEach(k => resource.Add(k, resFallBack[k]));
            return resource;
        }

        private static Dictionary<string, string> LoadResource(string relativePath)
        {
            var str = Resources.Load<TextAsset>(relativePath)?.text;
            return string.IsNullOrEmpty(str) ? null : Parse(str, relativePath);
        }

        private Dictionary<string, string> LoadStorage(string relativePath)
        {
            if (storeManager == null)
            {
                return null;
            }
            
            string str = null;
            // Missing files or directories are expected and leave str null without logging; any
            // other read error is logged.
            try
            {
                str = storeManager.LoadString(relativePath);
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception e)
            {
                I18nUtils.LogError($"Failed to read file: {relativePath} from storage, error: {e.Message}");
            }

            return string.IsNullOrEmpty(str) ? null : Parse(str, name);
        }
    }
}
