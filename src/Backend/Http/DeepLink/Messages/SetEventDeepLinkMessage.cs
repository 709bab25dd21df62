/*
 * Deep link message for set-event whose required integer event-id comes from GetInt, which throws
 * ArgumentException when the value is missing or not an integer.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class SetEventDeepLinkMessage
        : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "set-event";
        private const string RouteIdParameterCaption = "event-id";

        public int EventId { get; }

        public SetEventDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            EventId = GetInt(RouteIdParameterCaption);
        }
    }
}
