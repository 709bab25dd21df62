/*
 * Posts to the media-finalize endpoint of an activity, telling the server which snapshot names of
 * a session to keep, and returns whatever JSON the server answers with.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using fastJSON;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity.Upload
{
	public class ActivityMediaUploadApiGatewayOperation : BaseAuthApiGatewayOperation<object>
	{
		private const string FeatureUriPath = "/activities/{0}/media-finalize";

		public ActivityMediaUploadApiGatewayOperation(
			string activityId,
			string sessionId,
			List<string> imagesToKeep,
			System.Threading.CancellationToken cancellationToken = default) : base(HttpMethod.Post, string.Format(FeatureUriPath, activityId), cancellationToken)
		{
			AppendQueryParam("sessionId", sessionId);
			// Names are joined with commas, so ["a.jpg","b.jpg"] gives "a.jpg,b.jpg" and an empty
			// list gives an empty value.
			AppendQueryParam("mediaToKeep", string.Join(",", imagesToKeep));
		}

		/// <summary>
		/// Returns null for a missing or empty body, and otherwise the parsed JSON as a dynamic
		/// object.
		/// </summary>
		protected override async Task<object> ParseResponseAsync(HttpResponseMessage response)
		{
			if (response != null && response.Content != null)
			{
				string responseBody = await response.Content.ReadAsStringAsync();
				if (!string.IsNullOrEmpty(responseBody)){
					return JSON.ToObject<dynamic>(responseBody);
				}
				
			}

			return null;
		}
	}
}
