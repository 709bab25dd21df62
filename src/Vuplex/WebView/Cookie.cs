// Stand-in for Vuplex 3D WebView's Cookie: one browser cookie.
namespace Vuplex.WebView
{
    public class Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The host the cookie belongs to; a leading dot covers its subdomains too.
        /// </summary>
        public string Domain { get; set; }
    }
}
