/*
 * Builds the POST that uploads one ActivityData. The activity is serialized to JSON without its
 * local-only timeseries attributes and sent as a multipart field named "file" after passing
 * through EncoderUtils.ToBase64GzipString. The server's activityId is read from the response.
 */
using fastJSON;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using NLog;
using Sydenor.Backend.Activity.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sydenor.Backend.Activity.Upload
{
	public class ActivityUploadApiGatewayOperation : BaseAuthApiGatewayOperation<string>
	{
		private const string FeatureUriPath = "/activities";

		public ActivityUploadApiGatewayOperation(
			ActivityData activity,
			System.Threading.CancellationToken cancellationToken = default,
			IRetryHttpRequestAsyncPolicy retryPolicy = null) : base(HttpMethod.Post, FeatureUriPath, HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken)
		{
			// Local-only attributes are removed from the caller's own Timeseries only while the
			// body is serialized, and are put back afterwards; ToList copies the entries so
			// removing them is allowed.
			var localOnlyEntries = activity?.Timeseries?.Where(kv => int.TryParse(kv.Key, out var attrTypeId) && ((SydenorAttribute)attrTypeId).IsLocalOnly()).ToList();
			// A key that is not an integer, such as "abc", fails TryParse and stays in the body.
			localOnlyEntries?.ForEach(kv => activity.Timeseries.Remove(kv.Key));

			var parameters = fastJSONConfigurer.GetParameters(p =>
			{
				// fastJSON writes enums by name rather than by number.
				p.UseValuesOfEnums = false;
			});
	
			try
			{
				SetMultipartFormDataBody("file", 
							JSON.ToJSON(activity, parameters), 
							content => EncoderUtils.ToBase64GzipString(content));
			}
			finally
			{
				// Runs even if serialization throws, so the caller's Timeseries is always
				// restored.
				localOnlyEntries?.ForEach(kv => activity.Timeseries[kv.Key] = kv.Value);
			}
		}

		protected override async Task<string> ParseResponseAsync(HttpResponseMessage response)
		{
			if (response != null && response.Content != null)
			{
				string responseBody = await response.Content.ReadAsStringAsync();

				// Only a JSON object counts. Any other body, or an object without activityId,
				// gives null, and ActivityManager then neither records a server id nor starts a
				// check.
				if (JSON.Parse(responseBody) is IDictionary<string, object> responseDictionary)
				{
					return responseDictionary.GetString("activityId");
				}
			}

			return null;
		}
	}
}
