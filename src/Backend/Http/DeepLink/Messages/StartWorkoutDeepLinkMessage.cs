/*
 * Deep link message for start-workout that requires both an integer workout-id and an integer
 * route-id from the query string.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class StartWorkoutDeepLinkMessage : 
        BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-workout";
        
        private const string RouteIdParameterCaption = "route-id";
        private const string WorkoutIdParameterCaption = "workout-id";

        public int WorkoutId { get; }
        public int RouteId { get; }

        
        public StartWorkoutDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            var getParams = ParseParametersFromUri(uri);
            // workout-id is checked first, so when both are missing the exception names
            // workout-id; a non-integer value such as workout-id=abc fails the same way as a
            // missing one.
            if (!TryGetParameterAsInt(getParams, WorkoutIdParameterCaption, out int workoutId))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'. Missing parameter: " +
                    $"'{WorkoutIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            if (!TryGetParameterAsInt(getParams, RouteIdParameterCaption, out int routeId))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'. Missing parameter: " +
                    $"'{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            WorkoutId = workoutId;
            RouteId = routeId;
        }
    }
}
