/*
 * Renames a workout by POST to /interval/rename and returns the server's boolean result. Server
 * error 4058 is mapped to ApiNotFoundErrorException and is also reported as ignored.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Workout.Api
{
	public class ApiOperationRenameWorkout : ApiOperation<bool>
	{
		private int workoutId;
		private string name;

		public ApiOperationRenameWorkout(int workoutId, string name) : base(null)
		{
			this.workoutId = workoutId;
			this.name = name;
		}

		protected override string Uri => "/interval/rename";
		protected override HttpMethod HttpMethod => HttpMethod.Post;

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			// Unlike the list and enum operations, this method does not call base.SetUpParameters,
			// so it sets only these two parameters.
			p["intervalid"] = JsonConvertor.Format(workoutId);
			p["name"] = JsonConvertor.Format(name);
		}

		protected override bool ParseResult(object obj)
		{
			return JsonConvertor.ParseBool(obj);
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
