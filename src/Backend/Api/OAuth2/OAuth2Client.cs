/*
 * Sends HTTP requests with an OAuth 2 bearer token and retries once with a fresh token when the
 * server reports the token invalid. GetTokenPasswordAsync logs in with a username and password and
 * stores the resulting token in the token service. SendAsync needs that stored token and throws
 * OAuth2Exception otherwise, so logging in must come first.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Api.OAuth2
{
	public class OAuth2Client
	{
		public readonly OAuth2Config Config;
		private readonly HttpClient http;
		private readonly IUserRefreshService userRefreshService;
		private readonly IOAuthTokenService oAuthTokenService;
		public OAuth2Client(HttpClient http, OAuth2Config config, IUserRefreshService userRefreshService, IOAuthTokenService oAuthTokenService)
		{
			this.userRefreshService = userRefreshService;
			this.oAuthTokenService = oAuthTokenService ?? throw new ArgumentException("oAuthTokenService");
			this.http = http ?? throw new ArgumentNullException("http");
			Config = config ?? throw new ArgumentNullException("config");
		}

		public virtual async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
		{
			if (!this.oAuthTokenService.HasUserToken)
			{
				throw new OAuth2Exception("No OAuth token, is the user logged in?");
			}

			var accessToken = await this.oAuthTokenService.GetAccessTokenAsync(token, false);
			// No token means a local 401 response that carries the original request; nothing is
			// sent over the network.
			if (string.IsNullOrEmpty(accessToken))
			{
				return new HttpResponseMessage(HttpStatusCode.Unauthorized) { RequestMessage = request };
			}
			OAuth2Operations.SetBearerToken(request, accessToken);
			var response = await SendRawAsync(request, token);
			// Only a 401 whose body contains "invalid_token" triggers the retry; other 401 replies
			// are returned as they are.
			if (await OAuth2Operations.IsResponseInvalidToken(response))
			{
				token.ThrowIfCancellationRequested();
				//try to refresh the token
				this.oAuthTokenService.InvalidateGrantToken(token);
				accessToken = await this.oAuthTokenService.GetAccessTokenAsync(token, false);
				token.ThrowIfCancellationRequested();
				// If no new token can be obtained, the original 401 response is returned to the
				// caller.
				if (!string.IsNullOrEmpty(accessToken))
				{
					response.Dispose(); //we do not want to leak the invalid response which we override
					// HttpClient does not accept the same HttpRequestMessage twice, so the retry
					// sends a copy; this happens at most once per call.
					using (HttpRequestMessage clonedRequest = await request.CloneAsync())
					{
						OAuth2Operations.SetBearerToken(clonedRequest, accessToken);
						response = await SendRawAsync(clonedRequest, token);
					}
				}
			}

			return response;
		}

		/// <param name="username">email</param>
		/// <param name="password">password</param>
		public async Task<OAuth2Token> GetTokenPasswordAsync(string username, string password)
		{
			var token = await OAuth2Operations.GetTokenPasswordAsync(http, Config, username, password);
			if (token != null)
			{
				// Only a successful login replaces the stored token; a null result leaves the
				// service as it was.
				oAuthTokenService.Init(token, this.userRefreshService);
			}

			return token;
		}

		private async Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request, CancellationToken token)
		{
			return await http
			   .SendAsync(request, token)
			   .ConfigureAwait(false);
		}
	}
}
