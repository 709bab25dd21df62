/*
 * Uploads a workout file by POST to /interval/import with the caller's timeout, and returns the
 * parsed workout together with the server's isnew flag.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout.Api
{
	public class ApiOperationImportWorkout : ApiOperation<WorkoutImportResultData>
	{
		private WorkoutImportRequestData requestData;

		public ApiOperationImportWorkout(WorkoutImportRequestData requestData, TimeSpan operationTimeout, ApiManager apiManager = null) :
			base(operationTimeout, apiManager)
		{
			this.requestData = requestData;
		}

		protected override string Uri => "/interval/import";
		protected override HttpMethod HttpMethod => HttpMethod.Post;

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			// The content is sent as the text produced by ToBase64GzipString.
			p["file"] = requestData.Content.ToBase64GzipString();
			p["filename"] = requestData.FileName;

			// The request data is dropped after use, so parameters can be set up only once per
			// instance.
			requestData = null;
		}

		protected override WorkoutImportResultData ParseResultObject(IDictionary<string, object> json)
		{
			return new WorkoutImportResultData()
			{
				IsNew = JsonConvertor.GetBool(json, "isnew", false),
				Workout = WorkoutDataFactory.ParseWorkout(json["interval"] as IDictionary<string, object>),
			};
		}
	}
}
