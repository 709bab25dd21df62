// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): the URL decoding that the callers use.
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
    }
}
