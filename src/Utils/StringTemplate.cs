/*
 * Expands {name} placeholders from a variable dictionary, and backslash escapes, in one regex
 * pass. Each match is either a backslash with the character after it, or a braced name made of
 * letters, digits, underscore, dot or hyphen. Unknown escapes and unknown names are left exactly
 * as written.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PeldaRia.Utils;

namespace Sydenor.Utils
{
    public static class StringTemplate
    {
        private static readonly Dictionary<char, string> EscapeChars = new Dictionary<char, string>
        {
            ['r'] = "\r",
            ['n'] = "\n",
            ['\\'] = @"\",
            ['{'] = "{",
        };

        /// <summary>
        /// Matching runs left to right, so in \{a} the escape takes \{ first and the output is {a},
        /// not a variable lookup.
        /// </summary>
        private static readonly Regex RenderExpr = new Regex(@"\\.|{([A-Za-z0-9_.\-]+)}", RegexOptions.Compiled);

        public static string Render(string template, IDictionary<string, object> variables)
        {
            if (template == null)
            {
                return null;
            }

            if (variables == null)
            {
                throw new ArgumentNullException(nameof(variables));
            }

            return RenderExpr.Replace(template, match =>
            {
                switch (match.Value[0])
                {
                    case '\\':
                        return EscapeChars.TryGetValue(match.Value[1], out var escaped) ? escaped : match.Value;

                    case '{':
                        var variableName = match.Groups[1].Value;
                        if (variables.TryGetValue(variableName, out var variableValue))
                        {
                            return StringUtils.ToString(variableValue, null);
                        }

                        return match.Value;
                }

                return match.Value;
            });
        }
    }
}
