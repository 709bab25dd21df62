/*
 * Names of OAuth 2 form fields, grant types and token types, plus error codes that replies can
 * carry.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    internal class OAuth2Constants 
    {
		public const string Scope = "scope";
		public const string ResponseType = "response_type";
		public const string ClientId = "client_id";
		public const string ClientSecret = "client_secret";
		public const string RedirectUri = "redirect_uri";
		public const string State = "state";
		public const string Code = "code";
		public const string Username = "username";
		public const string Password = "password";
		public const string GrantType = "grant_type";
		public const string GrantTypeAuthorizationCode = "authorization_code";
		/// <summary>
		/// Equal to Password, and GrantTypeRefreshToken equals RefreshToken; each pair differs only
		/// in where the value goes, as a grant_type value or as a field name.
		/// </summary>
		public const string GrantTypePassword = "password";
		public const string GrantTypeClientCredentials = "client_credentials";
		public const string GrantTypeRefreshToken = "refresh_token";
		public const string TokenType = "token_type";
		public const string TokenTypeBearer = "Bearer";
		public const string AccessToken = "access_token";
		public const string RefreshToken = "refresh_token";
		public const string ExpiresIn = "expires_in";
		public const string AuthBearer = "Bearer";

		public const string InvalidClient = "invalid_client";
		public const string InvalidGrant = "invalid_grant";
		/// <summary>
		/// Upper-case codes carried as error text, unlike the lower-case OAuth 2 error codes above.
		/// </summary>
		public const string PasswordResetRequiredErrorCode = "PASSWORD_RESET_REQUIRED";
		public const string EmailNotFoundErrorCode = "EMAIL_NOT_FOUND";
		public const string InvalidPasswordErrorCode = "INVALID_PASSWORD";
		public const string UserDisabledErrorCode = "USER_DISABLED";
		public const string TooManyAttemptsErrorCode = "TOO_MANY_ATTEMPTS_TRY_LATER";
    }
}
