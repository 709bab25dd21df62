using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// Message for showing user garage which is screen with all supported and virtual bikes etc.
    /// </summary>
    public class ShowGarageDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-garage";

        /// <summary>
        /// Parameterless; only the scheme and the "show-garage" host are checked.
        /// </summary>
        public ShowGarageDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
        }
    }
}
