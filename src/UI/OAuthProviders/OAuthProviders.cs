using JetBrains.Annotations;
using Sydenor.UI.WebBrowser;
using PeldaRia.Utils;
using System;
using System.Linq;

namespace Sydenor.UI.OAuthProviders
{
	/// <summary>
	/// Represents access token from an OAuth provider.
	/// </summary>
	public class OAuthProviderToken
	{
		/// <summary>
		/// Access token from the OAuth provider.
		/// </summary>
		public string AccessToken { get; set; }

		/// <summary>
		/// Simplified error description. 
		/// </summary>
		public string Error { get; set; }

		/// <summary>
		/// The error code.
		/// </summary>
		public string ErrorReason { get; set; }

		/// <summary>
		/// The error message.
		/// </summary>
		public string ErrorDescription { get; set; }

		/// <summary>
		/// Returns errors existence
		/// </summary>
		public bool HasError => !string.IsNullOrEmpty(Error + ErrorReason + ErrorDescription);
	}

	/// <summary>
	/// The simple web view wrapper for OAuth providers usage.
	/// </summary>
	public abstract class OAuthProviderWebView<TProviderToken> : WebView where TProviderToken : OAuthProviderToken
	{
		/// <summary>
		/// Subscribers are held through WeakEvent, so the event does not keep its listeners alive.
		/// </summary>
		private WeakEvent<EventHandler<TProviderToken>> accessTokenProvidedEvent;
		
		/// <summary>
		/// Build the request URL.
		/// </summary>
		[CanBeNull] protected abstract string BuildRequestedLoginUrl();

		/// <summary>
		/// Whether the given URI matches the one that is expected for the OAuth Provider.
		/// </summary>
		[Pure] protected abstract bool IsExpectedRedirectUri(Uri uri);

		/// <summary>
		/// Extract token object from the given URI.
		/// </summary>
		[Pure] protected abstract TProviderToken ExtractProviderToken(Uri uri);

		/// <summary>
		/// Occurs where the user is successfully authorized, and the provider returned authorization info with the access token.
		/// </summary>
		[CanBeNull]
		public event EventHandler<TProviderToken> AccessTokenProvidedEvent {
			add => accessTokenProvidedEvent += value;
			remove => accessTokenProvidedEvent -= value;
		}

		/// <summary>
		/// Null by default, which means no cookie domain is named for cleanup.
		/// </summary>
		protected virtual string CookieDomainToClean => null;

		protected bool CookieInitialCleanUpDone { get; private set; }

		/// <summary>
		/// BuildRequestedLoginUrl is called twice, so overrides must return the same value on each
		/// call. A null or empty URL leaves the current Url unchanged.
		/// </summary>
		protected void InitRequestParams() {
			if (!string.IsNullOrEmpty(BuildRequestedLoginUrl()))
				Url = BuildRequestedLoginUrl();
		}

		/// <inheritdoc />
		protected override void OnUrlLoaded(Uri loadedUrl) {
			base.OnUrlLoaded(loadedUrl);
			// Every loaded URL is checked, so the token event fires again on each load that
			// matches the redirect URI.
			if (IsExpectedRedirectUri(loadedUrl)) {
				// The token may carry error fields instead of an access token, and subscribers
				// should check HasError.
				var token = ExtractProviderToken(loadedUrl);
				OnAccessTokenProvided(token);
			}
		}

		/// <inheritdoc />
		protected override void OnBrowserReady() {
			base.OnBrowserReady();
			// The login URL is set only once the browser is ready, after the base handling has
			// run.
			InitRequestParams();
		}

		private void OnAccessTokenProvided([NotNull] TProviderToken e) {
			// Handler exceptions are caught and logged by SafeInvoke, so a failing subscriber does
			// not break page-load handling.
			ExceptionUtils.SafeInvoke(accessTokenProvidedEvent, new object[] { this, e }, log);
		}
	}
}
