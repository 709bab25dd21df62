/*
 * Deep link message for the buy-subscription action; the base constructor checks only scheme and
 * host, and no query parameters are read.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class BuySubscriptionDeepLinkMessage :
        BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "buy-subscription";

        public BuySubscriptionDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
        }
    }
}
