using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    /// <summary>
    /// Turns HTML into plain text by removing tags and replacing a few entities.
    /// </summary>
    public static class HtmlUtils
    {
        /// <summary>
        /// Keys include the trailing semicolon, so "&amp;lt;" becomes "&lt;".
        /// </summary>
        private static readonly Dictionary<string, string> htmlEntities = new Dictionary<string, string>
        {
            {"&lt;", "<"},
            {"&gt;", ">"},
            {"&nbsp;", " "},
        };
        
        public static string StripHtml(string htmlString)
        {
            if (string.IsNullOrEmpty(htmlString))
            {
                return string.Empty;
            }

            // Tags are removed before entities are decoded, so a decoded "&lt" is never taken for
            // the start of a tag.
            htmlString = RemoveHtmlTags(htmlString);
            htmlString = ReplaceHtmlEntities(htmlString);
            return htmlString;
        }

        private static string ReplaceHtmlEntities(string htmlString)
        {
            foreach (var htmlEntity in htmlEntities.Keys)
            {
                htmlString = htmlString.Replace(htmlEntity, htmlEntities[htmlEntity]);
            }

            return htmlString;
        }

        private static string RemoveHtmlTags(this string htmlstring)
        {
            // The lazy match removes each tag up to the nearest ">", including tags that span
            // several lines.
            return Regex.Replace(htmlstring, @"<(.|\n)*?>", string.Empty);
        }
    }
}
