/*
 * Builds absolute links into the site at AppConfig.SydenorComUrl. Public links are resolved
 * directly against the base address. Authenticated links go through the site's redirect page and
 * carry a freshly fetched custom token. Both enum overloads map each enum value to one of the path
 * constants and hand the result to the matching string overload. Constants with a {0} slot are
 * formatted with urlParams first. Authenticated links need a user token from the token provider,
 * and each call sends a CustomTokenApiGatewayOperation on the service request queue.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider
{
	[UsedImplicitly]
	public class SydenorComUrlProvider
	{
		public Uri BaseUri { get; }

		public const string PasswordReset = "/reset-password";
		public const string Account = "me/settings";
		public const string Subscription = "/me/subscription";
		public const string SubscriptionCheckout = "/me/subscription/checkout";
		public const string DeactivateAccount = "/me/settings";
		/// <summary>
		/// The {0} slot is filled from urlParams by string.Format. Too few arguments throw
		/// FormatException.
		/// </summary>
		public const string ChallengeDetails = "/me/challenges/{0}";
		public const string ConnectedApps = "/me/connectedapps";
		public const string Activities = "/me/activity";
		public const string Career = "/me/career";
		public const string EventDetail = "/events/race/{0}";

		private readonly HttpRequestManager requestManager;
		private readonly IOAuthTokenProvider tokenProvider;

		public SydenorComUrlProvider(HttpRequestManager requestManager, IOAuthTokenProvider tokenProvider)
		{
			BaseUri = new Uri(AppConfig.SydenorComUrl);
			this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
			this.tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
		}

		/// <summary>
		/// True only while the token provider holds a user token. GetAuthenticatedUrl throws
		/// otherwise.
		/// </summary>
		public bool CanProvideAuthenticatedUrl => tokenProvider.HasUserToken;

		/// <summary>
		/// Get authenticated URL for <see cref="SydenorComAuthenticatedUrl"/>
		/// </summary>
		/// <param name="targetUrl">target page</param>
		/// <param name="urlParams">args for format expression</param>
		/// <returns>Redirect URL carrying the custom token and the escaped destination</returns>
		public async Task<Uri> GetAuthenticatedUrl(SydenorComAuthenticatedUrl targetUrl, params object[] urlParams)
		{
			switch (targetUrl)
			{
				case SydenorComAuthenticatedUrl.Account:
					return await GetAuthenticatedUrl(Account);
				case SydenorComAuthenticatedUrl.Subscription:
					return await GetAuthenticatedUrl(Subscription);
				case SydenorComAuthenticatedUrl.SubscriptionCheckout:
					return await GetAuthenticatedUrl(SubscriptionCheckout);
				case SydenorComAuthenticatedUrl.DeactivateAccount:
					return await GetAuthenticatedUrl(DeactivateAccount);
				case SydenorComAuthenticatedUrl.ChallengeDetails:
					// urlParams is passed whole to string.Format, so its first element fills {0}.
					return await GetAuthenticatedUrl(string.Format(ChallengeDetails, urlParams));
				case SydenorComAuthenticatedUrl.ConnectedApps:
					return await GetAuthenticatedUrl(ConnectedApps);
				case SydenorComAuthenticatedUrl.EventDetail:
					return await GetAuthenticatedUrl(string.Format(EventDetail, urlParams));
				case SydenorComAuthenticatedUrl.Activities:
					return await GetAuthenticatedUrl(Activities);
				case SydenorComAuthenticatedUrl.Career:
					return await GetAuthenticatedUrl(Career);
				default:
					// An enum value without a case here, such as PasswordReset, throws instead of
					// producing a link.
					throw new ArgumentException("Unsupported type of SydenorComAuthenticatedUrl enum", nameof(targetUrl));
			}
		}

		/// <summary>
		/// Get authenticated URL for a relative path
		/// </summary>
		/// <param name="targetUrl">should be URL with relative Uri</param>
		/// <returns>Redirect URL carrying the custom token and the escaped destination</returns>
		public async Task<Uri> GetAuthenticatedUrl(string targetUrl)
		{
			if (!CanProvideAuthenticatedUrl)
			{
				throw new InvalidOperationException("Authenticated URL can not be provide.Firebase access token is not available");
			}

			// UriKind.Relative makes an absolute URL string throw UriFormatException here, before
			// any request is sent.
			var target = new Uri(targetUrl, UriKind.Relative);
			// A new token is requested on every call, and the string it returns is placed into the
			// query as is.
			var requestToken = await new CustomTokenApiGatewayOperation().SendAsync(requestManager, QueueId.ServiceRequests);
			// Setting Path replaces any path of BaseUri, and the destination is escaped: for
			// /me/career the query becomes destination=%2Fme%2Fcareer&token=<token>.
			var uriBuilder = new UriBuilder(BaseUri)
			{
				Path = "redirect",
				Query = $"destination={Uri.EscapeDataString(target.ToString())}&token={requestToken}"
			};

			return uriBuilder.Uri;
		}

		/// <summary>
		/// Get public URL for <see cref="SydenorComPublicUrl"/>
		/// </summary>
		/// <param name="targetUrl">target page</param>
		/// <param name="urlParams">args for format expression</param>
		/// <returns>Absolute URL based on <see cref="BaseUri"/></returns>
		public Uri GetPublicUrl(SydenorComPublicUrl targetUrl, params object[] urlParams)
		{
			switch (targetUrl)
			{
				// Unlike the authenticated mapping, this one also covers PasswordReset.
				case SydenorComPublicUrl.PasswordReset:
					return GetPublicUrl(PasswordReset);
				case SydenorComPublicUrl.Account:
					return GetPublicUrl(Account);
				case SydenorComPublicUrl.Subscription:
					return GetPublicUrl(Subscription);
				case SydenorComPublicUrl.SubscriptionCheckout:
					return GetPublicUrl(SubscriptionCheckout);
				case SydenorComPublicUrl.DeactivateAccount:
					return GetPublicUrl(DeactivateAccount);
				case SydenorComPublicUrl.ChallengeDetails:
					return GetPublicUrl(string.Format(ChallengeDetails, urlParams));
				case SydenorComPublicUrl.ConnectedApps:
					return GetPublicUrl(ConnectedApps);
				case SydenorComPublicUrl.EventDetail:
					return GetPublicUrl(string.Format(EventDetail, urlParams));
				case SydenorComPublicUrl.Activities:
					return GetPublicUrl(Activities);
				case SydenorComPublicUrl.Career:
					return GetPublicUrl(Career);
				default:
					throw new ArgumentException("Unsupported type of SydenorComPublicUrl enum", nameof(targetUrl));
			}
		}

		/// <summary>
		/// Get public URL for a relative path
		/// </summary>
		/// <param name="targetUrl">should be URL with relative Uri</param>
		/// <returns>Absolute URL based on <see cref="BaseUri"/></returns>
		public Uri GetPublicUrl(string targetUrl)
		{
			var target = new Uri(targetUrl, UriKind.Relative);

			// In this resolution, a path with a leading slash replaces the whole path of BaseUri,
			// while one without resolves against its last segment.
			return new Uri(BaseUri, target);
		}
	}
}
