/*
 * Resolves the system language code and holds the error logger used by the translation classes.
 */
using System;
using UnityEngine;
using System.Linq;
using PeldaRia.Logging;
using System.Globalization;
using Sydenor.Backend.Settings;

namespace Sydenor.Translation
{
    public static class I18nUtils
    {
        public static string GetSystemLanguageIso()
        {
            // A configured AppConfig.SystemLang overrides the platform value; otherwise the name
            // of Unity's SystemLanguage value is matched against culture English names, giving a
            // two-letter code or null if no culture matches.
            return AppConfig.SystemLang ?? GetLanguageIso(Application.systemLanguage);
        }

        private static string GetLanguageIso(SystemLanguage language)
        {
            var languageName = Enum.GetName(language.GetType(), language);
            var cultureInfNeutral = CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .FirstOrDefault(x => x.EnglishName == languageName);
            return cultureInfNeutral?.TwoLetterISOLanguageName;
        }

        public static void Init()
        {
            var log = SydenorLogger.GetLogger(typeof(I18n));
            LogError = s => log.Error(s);
        }

        /// <summary>
        /// Starts as Unity's Debug.LogError; Init replaces it with an action that writes to the
        /// I18n logger.
        /// </summary>
        public static Action<string> LogError = Debug.LogError;
    }
}
