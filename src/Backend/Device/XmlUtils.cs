using System.Text;
using System.Xml;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Checks and cleans text against the characters XML 1.0 allows, so device names can be
    /// written into XML documents.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// True for null, empty text and text made only of allowed characters, including properly
        /// paired surrogates.
        /// </summary>
        public static bool IsValidXmlString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    continue;
                }

                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    i++;
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The text without the characters XML does not allow; null stays null.
        /// </summary>
        public static string RemoveInvalidXmlCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    result.Append(text[i]);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    result.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
            }

            return result.ToString();
        }
    }
}
