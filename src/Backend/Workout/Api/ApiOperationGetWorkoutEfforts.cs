/*
 * Requests a user's recorded efforts on one workout and parses the returned JSON array into
 * WorkoutEffortData objects.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationGetWorkoutEfforts : ApiOperation<List<WorkoutEffortData>>
    {
        /// <summary>
        /// Together these ask the server for at most five efforts, ordered by date with the newest
        /// first.
        /// </summary>
        private const int ResultsLimit = 5;
        private const string OrderBy = "date";
        private const string OrderByDirection = "desc";

        private int workoutId;
        private string userName;

        public ApiOperationGetWorkoutEfforts(int workoutId, string userName)
        {
            this.workoutId = workoutId;
            this.userName = userName;
        }
        
        protected override HttpMethod HttpMethod => HttpMethod.Get;

        protected override string Uri => "interval/passes";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Base parameters go in first, so the keys set below replace any base value under the
            // same key.
            base.SetUpParameters(p);

            p["intervalid"] = workoutId.ToString();
            p["nickname"] = userName;
            p["limit"] = ResultsLimit.ToString();
            p["orderby"] = OrderBy;
            p["orderdir"] = OrderByDirection;
        }

        protected override List<WorkoutEffortData> ParseResultArray(IList<object> json)
        {
            return WorkoutDataFactory.ParseWorkoutEffortList(json);
        }
    }
}
