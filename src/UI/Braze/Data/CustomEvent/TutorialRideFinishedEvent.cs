/*
 * Event for a finished tutorial ride, carrying the fraction of the route completed and the route
 * id; both distances are validated before the division.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Braze.Data.CustomEvent
{
    public class TutorialRideFinishedEvent : BasicBrazeCustomEvent
    {
        private const string EventName = "tutorial_ride_finished";
        private const string CustomPropertyCompletionRate = "completion_rate";
        private const string CustomPropertyRouteId = "route_id";

        public TutorialRideFinishedEvent(int routeId, double elapsedDistance, double totalDistance) : base(EventName)
        {
            // A NaN or infinite distance throws ArgumentException before any division happens.
            if (double.IsInfinity(elapsedDistance) || double.IsNaN(elapsedDistance))
            {
                throw new ArgumentException($"The value of parameter {nameof(elapsedDistance)} must be valid number - " + $"value {elapsedDistance} passed.");
            }

            if (double.IsInfinity(totalDistance) || double.IsNaN(totalDistance))
            {
                throw new ArgumentException($"The value of parameter {nameof(totalDistance)} must be valid number - " + $"value {totalDistance} passed.");
            }

            // Double division by zero does not throw on its own (it gives infinity or NaN), so a
            // zero total is rejected here.
            if (totalDistance == 0)
            {
                throw new DivideByZeroException($"Teh value of parameter {nameof(totalDistance)} must  not be zero");
            }

            // Example: elapsed 750 and total 1000 on route 7 give completion_rate 0.75 and
            // route_id 7; a ratio above 1 is not clamped.
            Properties = new Dictionary<string, object>
            {
                [CustomPropertyCompletionRate] = elapsedDistance / totalDistance,
                [CustomPropertyRouteId] = routeId,
            };
        }
    }
}
