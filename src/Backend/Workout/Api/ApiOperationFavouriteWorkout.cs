/*
 * Adds a workout to or removes it from the user's favourites through one endpoint, choosing the
 * HTTP verb from the requested operation type; WorkoutManager sends it and then refetches the
 * workout.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationFavouriteWorkout : ApiOperation<bool>
    {
        private readonly OperationFavouriteType type;
        private readonly int workoutId;

        public ApiOperationFavouriteWorkout(int workoutId, OperationFavouriteType type)
        {
            this.workoutId = workoutId;
            this.type = type;
        }

        /// <summary>
        /// Add becomes POST; Remove and any other value become DELETE.
        /// </summary>
        protected override HttpMethod HttpMethod => type switch
        {
            OperationFavouriteType.Add => HttpMethod.Post,
            _ => HttpMethod.Delete
        };

        protected override string Uri => "/interval/link";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }
    }
}
