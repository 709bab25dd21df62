// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): the URL escaping and decoding that the callers use.
using System.Text;
using System.Web;

namespace UnityEngine.Networking
{
    /// <summary>Web request helpers.</summary>
    public class UnityWebRequest
    {
        /// <summary>Decodes %XX escapes and '+' (as a space) in a URL part, reading bytes in the given encoding.</summary>
        public static string UnEscapeURL(string s, Encoding e)
        {
            return HttpUtility.UrlDecode(s, e);
        }

        /// <summary>Escapes a URL part as %XX in UTF-8.</summary>
        public static string EscapeURL(string s)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }
    }
}
