/*
 * Fetches one user's feature flags with a POST to the features endpoint and turns the JSON array
 * of strings in the reply into a sorted set of flags. The constructor sets a ten-second timeout,
 * asks for a JSON response and picks the request body. The ParseResponseAsync override reads the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Feature
{
	public class FeatureApiGatewayOperation : BaseApiGatewayOperation<SortedSet<FeatureFlag>>
	{
		private const string FeatureUriPath = "/features";
		
		public FeatureApiGatewayOperation(int userId, CancellationToken cancellationToken = default)
			: base(HttpMethod.Post, FeatureUriPath, HttpCompletionOption.ResponseContentRead,
				cancellationToken: cancellationToken)
		{
			this.Timeout = TimeSpan.FromSeconds(10);
			this.AcceptJsonAsResponse = true;
			// A userId of -1 sends an empty JSON object, so the request names no user; any other
			// value is sent as the userId field.
			if (userId == -1)
			{
				this.SetJsonBody("{}");
			}
			else
			{
				this.SetJsonBody(new FeatureApiGatewayOperationBody { UserId = userId });
			}
		}

		protected override async Task<SortedSet<FeatureFlag>> ParseResponseAsync(HttpResponseMessage response)
		{
			var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			return FeatureDataFactory.ParseFeatures(JSON.ToObject<List<string>>(jsonString));
		}

		private class FeatureApiGatewayOperationBody
		{
			[DataMember(Name = "userId")]
			public int UserId;
		}
	}
}
