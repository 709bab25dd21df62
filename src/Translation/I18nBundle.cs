/*
 * Holds one named set of translated strings, loaded from an I18nResourceReader on the first lookup
 * after each language change. SetLocalization and SetDefaultLocalization only record the language
 * and drop the cached dictionaries. The next Get then loads the default dictionary as the
 * fallback, plus the localized one, and looks a key up in the localized set first and the fallback
 * second. A key found in neither is logged and returned wrapped in exclamation marks. The setters
 * and the lookup path share the loaded flag and the dictionaries, with a memory barrier after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PeldaRia.Utils;
using Sydenor.Backend.Storage;

namespace Sydenor.Translation
{
    public class I18nBundle
    {
        private readonly I18nResourceReader resourceReader;
        
        private bool loaded;
        private Dictionary<string, string> resource;
        private Dictionary<string, string> fallBackResource;

        public I18nBundle(string resourceName, IStorageManager storageManager = null)
        {
            ResourceName = resourceName.EmptyToNull() ?? throw new ArgumentNullException(nameof(resourceName));
            loaded = false;
            resourceReader = new I18nResourceReader(resourceName, storageManager);
        }

        public string ResourceName { get; }

        public string Lang { get; private set; }
        /// <summary>
        /// A null Lang means the default resource, so Load reuses the fallback dictionary instead
        /// of reading a localized file.
        /// </summary>
        public bool IsDefaultResource => Lang == default;

        public void SetLocalization(string lang)
        {
            lang = lang.EmptyToNull() ?? throw new ArgumentNullException(nameof(lang));
            
            if (Lang == lang)
            {
                return;
            }

            SetLocalizationInternal(lang);
        }

        public void SetDefaultLocalization()
        {
            if (Lang == null)
            {
                return;
            }
            
            Lang = null;
            SetLocalizationInternal(Lang);
        }

        public string Get(string key)
        {
            TryGetString(key, out var value);
            return value;
        }

        public string Get(string key, params object[] args)
        {
            // On a missing key the "!key!" placeholder is returned as it is, without formatting
            // the arguments into it.
            if (!TryGetString(key, out var value))
            {
                return value;
            }
            
            return string.Format(value, args);
        }

        private void SetLocalizationInternal(string lang)
        {
            Lang = lang;
            // Clearing the fallback too makes the next Load read the default resource again, not
            // just the localized one.
            resource = fallBackResource = null;
            loaded = false;
            
            Thread.MemoryBarrier();
        }

        private string GetObject(string key)
        {
            if (!loaded)
            {
                Load();
                loaded = true;
                
                Thread.MemoryBarrier();
            }

            var value = resource?.GetValueOrDefault(key);
            if (value != null)
            {
                return value;
            }

            value = fallBackResource?.GetValueOrDefault(key);
            return value;
        }

        private bool TryGetString(string key, out string value)
        {
            value = GetObject(key);
            if (value == null)
            {
                value = MissingKeyValue(key);
                return false;
            }
            return true;
        }
        
        private string MissingKeyValue(string key)
        {
            I18nUtils.LogError($"Missing key: {key} in: {ResourceName}");
            return $"!{key}!";
        }

        private void Load()
        {
            if (fallBackResource == null)
            {
                fallBackResource = resourceReader.LoadDefault();
            }
            
            resource = IsDefaultResource ? fallBackResource : resourceReader.LoadLocalized(Lang);
        }
    }
}
