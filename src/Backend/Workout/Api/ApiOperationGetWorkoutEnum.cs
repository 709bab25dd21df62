/*
 * Fetches workouts by id from the /interval/enum endpoint and parses the returned array into
 * WorkoutData items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationGetWorkoutEnum : ApiOperation<IReadOnlyList<WorkoutData>>
    {
        private readonly int[] ids;

        public ApiOperationGetWorkoutEnum(IEnumerable<int> workoutIds) : base(null)
        {
            // The ids are copied once, so later changes to the source sequence don't affect the
            // request; null throws.
            ids = workoutIds?.ToArray() ?? throw new ArgumentNullException(nameof(workoutIds));
        }

        protected override string Uri => "/interval/enum";


        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            base.SetUpParameters(p);

            // Ids 3 and 7 are sent as "[3,7]", and no ids as "[]".
            p["ids"] = "[" + string.Join(",", ids) + "]";
        }

        protected override IReadOnlyList<WorkoutData> ParseResultArray(IList<object> json)
        {
            return WorkoutDataFactory.ParseWorkoutList(json);
        }
    }
}
