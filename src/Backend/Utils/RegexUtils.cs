using System.Text.RegularExpressions;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Regular expression shortcuts.
    /// </summary>
    public static class RegexUtils
    {
        /// <summary>
        /// The first match of the pattern in the input, without surrounding whitespace; null when
        /// there is none (or the input is null).
        /// </summary>
        public static string FirstMatch(string input, string pattern)
        {
            if (input == null)
            {
                return null;
            }

            var match = Regex.Match(input, pattern);
            return match.Success ? match.Value.Trim() : null;
        }
    }
}
