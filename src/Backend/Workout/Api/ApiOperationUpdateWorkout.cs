/*
 * Sends a workout's edited data by PUT to /interval/detail and returns no parsed result. As in the
 * rename operation, error 4058 maps to ApiNotFoundErrorException and is treated as ignored.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Workout.Api
{
	public class ApiOperationUpdateWorkout : ApiOperation
	{
		private readonly int workoutId;
		private readonly WorkoutUpdateData data;

		public ApiOperationUpdateWorkout(int workoutId, WorkoutUpdateData data) : base(null)
		{
			this.workoutId = workoutId;
			this.data = data;
		}

		protected override string Uri => "/interval/detail";
		protected override HttpMethod HttpMethod => HttpMethod.Put;

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["intervalid"] = JsonConvertor.Format(workoutId);
			// The whole WorkoutUpdateData object is serialized with fastJSON into one parameter,
			// next to the formatted id.
			p["interval"] = fastJSON.JSON.ToJSON(data);
		}

		protected override ApiErrorException GetSpecificException(ApiError error)
		{
			if (error.Code == 4058)
			{
				return new ApiNotFoundErrorException(Error);
			}

			return base.GetSpecificException(error);
		}

		protected override bool IsErrorIgnored(ApiError error)
		{
			if (base.IsErrorIgnored(error))
			{
				return true;
			}
			if (error.Code == 4058)
			{
				return true;
			}
			return false;
		}
	}
}
