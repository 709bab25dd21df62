/*
 * Fetches one workout's full detail by id and turns the JSON object into WorkoutData through
 * WorkoutDataFactory; WorkoutManager uses it as the detail cache's loader.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationGetWorkout : ApiOperation<WorkoutData>
    {
        private readonly int workoutId;

        public ApiOperationGetWorkout(int workoutId)
        {
            this.workoutId = workoutId;
        }

        /// <summary>
        /// This path is shared with ApiOperationDeleteWorkout, which overrides the method to
        /// DELETE; this class keeps the base method.
        /// </summary>
        protected override string Uri => "/interval/detail";
        
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }

        protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
        {
            return WorkoutDataFactory.ParseWorkout(json);
        }
    }
}
