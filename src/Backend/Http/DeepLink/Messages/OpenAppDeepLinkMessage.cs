/*
 * Deep link message for open-app; only the scheme and host are checked, by the base constructor.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class OpenAppDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "open-app";

        public OpenAppDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
        }
    }
}
