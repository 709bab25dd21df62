/*
 * Owns the bundles it creates and the application language, and pushes each language change to all
 * of them. The first supported language is the default. Bundles get SetDefaultLocalization for it
 * and SetLocalization for any other language, so the default language is read from the unlocalized
 * resource directory. Add names a bundle after the calling member when no name is given. All
 * bundles share the storage manager taken from the IoC container at construction.
 */
using System;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Settings;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Translation
{
    public class I18nManager
    {
        private readonly IStorageManager storageManager;
        private readonly List<I18nBundle> bundles = new List<I18nBundle>();
        
        public I18nManager(params string[] langs)
        {
            SupportedLangs = langs ?? throw new ArgumentNullException(nameof(langs));
            
            if (langs.Length == 0)
            {
                throw new ArgumentException("Input supported languages array can not be empty", nameof(langs));
            }

            DefaultLang = langs.Length == 0 ? null : langs[0];
            Lang = DefaultLang;

            storageManager = IoC.Get<IStorageManager>();
        }

        public string[] SupportedLangs { get; }

        public string[] SupportedLangLongs
        {
            get
            {
                var count = SupportedLangs.Length;
                var result = new string[count];

                for (var i = 0; i < count; i++)
                {
                    var lang = CultureInfo.GetCultureInfoByIetfLanguageTag(SupportedLangs[i]).NativeName;
                    // Only the first character is upper-cased, so a native name such as "español"
                    // becomes "Español".
                    lang = lang.Substring(0, 1).ToUpper() + lang.Substring(1);
                    result[i] = lang;
                }

                return result;
            }
        }

        public string DefaultLang { get; }
        public string Lang { get; private set; }
        public string LangLong
        {
            get
            {
                var lang = CultureInfo.GetCultureInfoByIetfLanguageTag(Lang).NativeName;
                lang = lang.Substring(0, 1).ToUpper() + lang.Substring(1);
                return lang;
            }
        }
        /// <summary>
        /// A bundle added after a SetLang call starts on the default resource and follows the
        /// chosen language only from the next SetLang.
        /// </summary>
        public I18nBundle Add([CallerMemberName] string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            
            var bundle = new I18nBundle(name, storageManager);
            bundles.Add(bundle);

            return bundle;
        }

        public void SetLang(string lang)
        {
            // A null, empty or unsupported code falls back to the system language if it is
            // supported, else to DefaultLang; with langs "en" and "de" and a system language of
            // "de", SetLang("xx") selects "de".
            if (lang == null || lang.EmptyToNull() == null || !SupportedLangs.Contains(lang))
            {
                var systemLanguage = I18nUtils.GetSystemLanguageIso();
                lang = SupportedLangs.Contains(systemLanguage) ? systemLanguage : DefaultLang;
            }

            Lang = lang;
            foreach (var bundle in bundles)
            {
                if (Lang == DefaultLang)
                {
                    bundle.SetDefaultLocalization();
                }
                else
                {
                    bundle.SetLocalization(Lang);
                }
            }
        }
        
    }
}
