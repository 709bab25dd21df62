/*
 * Groups the per-locale contents of one translation file under that file's name.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Sydenor.Translation
{
    [UsedImplicitly]
    public class LocalazyTranslationData
    {
        public string FileName { get; set; }
        public List<LocalazyLocaleData> Locales { get; set; }
    }
}
