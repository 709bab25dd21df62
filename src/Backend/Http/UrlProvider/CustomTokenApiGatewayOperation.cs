/*
 * Fetches a custom token from the gateway's /user/custom-token endpoint with an authenticated GET
 * and returns the customToken field of the JSON body.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http.UrlProvider
{
	public class CustomTokenApiGatewayOperation : BaseAuthApiGatewayOperation<string>
	{
		public const string CustomTokenUriPath = "/user/custom-token";
		
		public CustomTokenApiGatewayOperation(CancellationToken cancellationToken = default)
			: base(HttpMethod.Get, CustomTokenUriPath, HttpCompletionOption.ResponseContentRead, null, cancellationToken)
		{
		}
		
		protected override async Task<string> ParseResponseAsync(HttpResponseMessage response)
		{
			// A missing body or a non-success status yields null rather than an exception, so
			// callers can receive a null token.
			if (response?.Content == null || !response.IsSuccessStatusCode)
			{
				return null;
			}

			var responseStr = await response.Content.ReadAsStringAsync();
			var responseObject = JSON.ToObject<CustomTokenData>(responseStr);

			return responseObject.Token;
		}
			
		public class CustomTokenData
		{
			/// <summary>
			/// The DataMember name matches the customToken key of the response body.
			/// </summary>
			[DataMember(Name = "customToken")]
			public string Token { get; set; }
		}
	}
}
