/*
 * Deep link message for set-route-category; GetInt parses category-id from the original URI and
 * throws ArgumentException if it is absent, blank or not an integer.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class SetRouteCategoryDeepLinkMessage
        : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "set-route-category";
        private const string RouteCategoryIdParameterCaption = "category-id";
        
        public int CategoryId { get; }

        public SetRouteCategoryDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            CategoryId = GetInt(RouteCategoryIdParameterCaption);
        }
    }
}
