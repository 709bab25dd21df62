/*
 * Deep link message for start-route that needs an integer route-id and takes an optional mode
 * value converted to a RideMode.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class StartRouteDeepLinkMessage
        : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-route";
        
        private const string RouteIdParameterCaption = "route-id";
        private const string ModeParameterCaption = "mode";

        public int RouteId { get; }
        
        public RideMode Mode { get; } 

        public StartRouteDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            // The query is parsed once and reused for both parameter lookups.
            var getParams = ParseParametersFromUri(uri);
            if (!TryGetParameterAsInt(getParams, RouteIdParameterCaption, out int routeId))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            // The result is ignored: when mode is absent or blank, mode is null and that null is
            // what ToRideMode receives.
            TryGetParameter(getParams, ModeParameterCaption, out string mode);
            Mode = mode.ToRideMode();

            RouteId = routeId;
        }
    }
}
