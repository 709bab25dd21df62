/*
 * Builds the DELETE request that removes one workout on the server, which
 * WorkoutManager.DeleteWorkout sends, and decides how a workout-not-found reply is handled.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationDeleteWorkout : ApiOperation
    {
        private readonly int workoutId;

        public ApiOperationDeleteWorkout(int workoutId) : base(null)
        {
            this.workoutId = workoutId;
        }

        protected override string Uri => "/interval/detail";

        protected override HttpMethod HttpMethod => HttpMethod.Delete;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The workout id travels as the intervalid parameter, formatted through JsonConvertor.
            p["intervalid"] = JsonConvertor.Format(workoutId);
        }

        protected override ApiErrorException GetSpecificException(ApiError error)
        {
            // A workout-not-found code maps to ApiNotFoundErrorException; every other code falls
            // back to the base mapping.
            if (error.Code == (int) ApiErrorCode.WorkoutNotFound)
            {
                return new ApiNotFoundErrorException(Error);
            }

            return base.GetSpecificException(error);
        }

        /// <summary>
        /// Ignores whatever the base ignores, plus the workout-not-found code.
        /// </summary>
        protected override bool IsErrorIgnored(ApiError error)
        {
            if (base.IsErrorIgnored(error))
            {
                return true;
            }

            return error.Code == (int) ApiErrorCode.WorkoutNotFound;
        }
    }
}
