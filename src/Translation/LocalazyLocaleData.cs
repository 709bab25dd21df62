/*
 * Data holder for one locale: its two-letter code, its display name and its key-to-text content.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Sydenor.Translation
{
    [UsedImplicitly]
    public class LocalazyLocaleData
    {
        public string TwoLetterCodeIso { get; set; }
        public string LangName { get; set; }
        public Dictionary<string, string> Content { get; set; }
    }
}
