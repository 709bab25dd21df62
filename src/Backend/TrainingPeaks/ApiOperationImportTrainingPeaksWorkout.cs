/*
 * Asks the tpwodimport endpoint to import one TrainingPeaks workout for the user and parses the
 * workout it returns.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
	public class ApiOperationImportTrainingPeaksWorkout : ApiOperation<WorkoutData>
	{
		private readonly int userId;

		private readonly ulong wodId;

		public ApiOperationImportTrainingPeaksWorkout(
			int userId,
			ulong wodId)
		{
			this.userId = userId;
			this.wodId = wodId;
		}

		protected override string Uri => "/user/interval/tpwodimport";

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["userid"] = userId.ToString();
			p["wodid"] = wodId.ToString();
		}

		protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
		{
			// The workout sits under the result's "interval" key, and the cast requires that value
			// to be a JSON object.
			return WorkoutDataFactory.ParseWorkout((IDictionary<string, object>) json["interval"]);
		}
	}
}
