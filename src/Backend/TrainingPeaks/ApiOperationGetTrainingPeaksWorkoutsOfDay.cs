/*
 * Requests the user's TrainingPeaks workouts of the day from the tpwodlist endpoint and parses the
 * result array with TrainingPeaksDataFactory.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.TrainingPeaks
{
	public class ApiOperationGetTrainingPeaksWorkoutsOfDay : ApiOperation<IReadOnlyList<TrainingPeaksData>>
	{
		private const int ApiNotAuthorizedErrorCode = 5010;



		private readonly int userId;

		private readonly bool includeUnsupported;

		public ApiOperationGetTrainingPeaksWorkoutsOfDay(int userId, bool includeUnsupported = false) {
			this.userId = userId;
			this.includeUnsupported = includeUnsupported;
		}

		protected override string Uri => "/user/interval/tpwodlist";

		protected override void SetUpParameters(IDictionary<string, string> p) {
			p["userid"] = userId.ToString();
			// includeUnsupported is sent in the API's boolean string form produced by
			// ApiEventFilter.
			p["include_unsupported"] = ApiEventFilter.BoolToApiStr(includeUnsupported);
		}

		protected override IReadOnlyList<TrainingPeaksData> ParseResultArray(IList<object> json) {
			return TrainingPeaksDataFactory.ParseTrainingPeakDataList(json);
		}

		protected override Api.ApiErrorException GetSpecificException(ApiError error) {
			// Error code 5010 is thrown directly as ApiNotAuthorizedException instead of being
			// returned for the base class to handle; other codes go through the base mapping.
			if (error.Code == ApiNotAuthorizedErrorCode) {
				throw new ApiNotAuthorizedException(error.Message);
			}

			return base.GetSpecificException(error);
		}
	}
}
