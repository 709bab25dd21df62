/*
 * Builds links into the user's web account that log the user in automatically. Each link passes
 * the current OAuth access token, Base64-encoded and URL-encoded, to the site's JWT login path
 * together with either a named navigation target (optionally with an id) or a relative location.
 * The token is fetched anew for every link under the user-operation cancellation token, so each
 * call is asynchronous and may fail if no token can be obtained. The base URL is read once from
 * AppConfig.MyWeb when the object is built. Constant links to public help and store pages are
 * exposed alongside.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
	public class MySydenorUris
	{
		private enum SydenorUrlAction
		{
			TrainingDiary,
			ShowActivityDetail
		}
		private const string TrainingDiaryNavigation = "training-diary";
		private const string ActivityDetailNavigation = "activity-detail";

		/// <summary>
		/// The {1} slot takes the encoded token and {2} the navigation key; for the diary the
		/// result is "{base}/login/jwt?accessToken=...&amp;navigate=training-diary".
		/// </summary>
		private const string NavigationUriTemplate = "{0}/login/jwt?accessToken={1}&navigate={2}";
		/// <summary>
		/// Used for targets given as a path rather than a navigation key; the path itself is
		/// URL-encoded into {2}.
		/// </summary>
		private const string LocationUriTemplate = "{0}/login/jwt?accessToken={1}&locationUrl={2}";
		private const string NavigationUriWithIdTemplate = "{0}/login/jwt?accessToken={1}&navigate={2}&id={3}";

		private const string NewRaceLocation = "/onlinerace/create";

		private readonly IOAuthTokenProvider oAuthTokenProvider;
		private readonly ICancellationTokenProvider cancellationTokenProvider;
		private readonly string mySydenorBaseUrl;

		public const string TermsUrl = "https://links.example/terms-of-use";
		public const string PrivacyUrl = "https://links.example/privacy-policy";
		public const string KbRunningUrl = "https://links.example/kb-running";
		public const string KbDevicesUrl = "https://links.example/kb-trainer-sensors";
		public const string ThirdPartyUrl = "https://links.example/kb-3rd-party";
		public const string SydenorComUrl = "https://links.example/home";
		public const string SydenorPlayUrl = "https://links.example/google-play";
		public const string SydenorAppStoreUrl = "https://links.example/app-store";
		public const string SydenorCareerUrl = "https://links.example/kb-career";
		public const string OutdoorAchievementsSupportUrl = "https://links.example/kb-support";
		public const string KbGetStarted = "https://links.example/kb-get-started";
		public const string KbDevicesRunningUrl = "https://links.example/kb-running-devices";
		public const string KbRegisteredDevicesUrl = "https://links.example/registered-devices";

		/// <summary>
		/// Every SydenorUrlAction value needs an entry here, otherwise GetLoggedUrl throws
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<SydenorUrlAction, string> actionToUrlMapping = new Dictionary<SydenorUrlAction, string>
		{
			{SydenorUrlAction.TrainingDiary, TrainingDiaryNavigation},
			{SydenorUrlAction.ShowActivityDetail, ActivityDetailNavigation}
		};

		public MySydenorUris(IOAuthTokenProvider oAuthTokenProvider, ICancellationTokenProvider cancellationTokenProvider)
		{
			this.oAuthTokenProvider = oAuthTokenProvider;
			this.cancellationTokenProvider = cancellationTokenProvider;
			mySydenorBaseUrl = AppConfig.MyWeb;
		}

		public Task<string> GetUrlForTrainingDiary()
		{
			return GetLoggedUrl(SydenorUrlAction.TrainingDiary);
		}

		public Task<string> GetUrlForActivityDetail(string activityId)
		{
			return GetLoggedUrl(SydenorUrlAction.ShowActivityDetail, activityId);
		}

		public Task<string> GetUrlForCreateOnlineRace()
		{
			return GetLoggedUrl(NewRaceLocation);
		}

		private async Task<string> GetLoggedUrl(SydenorUrlAction action, string actionId = null)
		{
			// The dictionary indexer throws for an action with no entry, before any token is
			// requested.
			var urlNavigation = actionToUrlMapping[action];
			var accessTokenEncoded = await GetAccessTokenValueAsBase64();
			// An empty id is treated like a missing one, so "" produces the link without the id
			// parameter; an id of "42" appends "&id=42".
			if (string.IsNullOrEmpty(actionId))
			{
				return string.Format(NavigationUriTemplate, mySydenorBaseUrl, HttpUtils.UrlEncode(accessTokenEncoded), urlNavigation);
			}
			return string.Format(NavigationUriWithIdTemplate, mySydenorBaseUrl, HttpUtils.UrlEncode(accessTokenEncoded), urlNavigation, HttpUtils.UrlEncode(actionId));
		}

		private async Task<string> GetLoggedUrl(string locationUrl)
		{
			var accessTokenEncoded = await GetAccessTokenValueAsBase64();
			// With NewRaceLocation the path "/onlinerace/create" is URL-encoded before it is
			// placed after locationUrl=.
			return string.Format(LocationUriTemplate, mySydenorBaseUrl, HttpUtils.UrlEncode(accessTokenEncoded), HttpUtils.UrlEncode(locationUrl));
		}

		private async Task<string> GetAccessTokenValueAsBase64()
		{
			var token = await this.oAuthTokenProvider.GetAccessTokenAsync(this.cancellationTokenProvider.GetUserOperationToken(), false);
			// Base64 output can contain '+', '/' and '=', which is why callers URL-encode the
			// result; a null token makes GetBytes throw ArgumentNullException.
			var tokenData = Encoding.UTF8.GetBytes(token);
			return Convert.ToBase64String(tokenData);
		}
	}
}
