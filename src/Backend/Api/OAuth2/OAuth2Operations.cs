/*
 * Stateless OAuth 2 helpers that OAuth2Client uses. One attaches a bearer token to a request, one
 * checks whether a reply rejects the token as invalid, and one runs the password grant.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Sydenor.Backend.Login.ApiOperations;

namespace Sydenor.Backend.Api.OAuth2
{
	public static class OAuth2Operations
	{
		public static void SetBearerToken(HttpRequestMessage request, string token)
		{
			// Replaces any Authorization header already on the request, which lets a cloned
			// request be re-signed with a new token.
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
		}

		public static async Task<bool> IsResponseInvalidToken(HttpResponseMessage response)
		{
			if (response.StatusCode != HttpStatusCode.Unauthorized || response.Content == null)
			{
				return false;
			}
			var body = await response.Content.ReadAsStringAsync()
			   .ConfigureAwait(false);
			// A plain substring check on the quoted code: a 401 with {"error":"invalid_token"}
			// matches, while a 403 or a 401 without that text does not.
			return body != null && body.Contains("\"invalid_token\"");
		}

		/// <param name="username">email</param>
		/// <param name="password">password</param>
		public static Task<OAuth2Token> GetTokenPasswordAsync(HttpClient http, OAuth2Config config, string username, string password)
		{
			// Null and empty input are rejected in the same way, both with ArgumentNullException.
			if (string.IsNullOrEmpty(username))
			{
				throw new ArgumentNullException("username");
			}

			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentNullException("password");
			}

			var accessTokenOp = new GetAccessTokenOperation(username, password, config);
			return accessTokenOp.SendDirectlyAsync(http);
		}
	}
}
