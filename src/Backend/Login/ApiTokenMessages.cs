namespace Sydenor.Backend.Login
{
    /// <summary>
    /// The user's session cannot go on and the user must sign in again; with InvalidClient the
    /// API refused this app version itself.
    /// </summary>
    public class ApiForceLogoutMessage
    {
        public ApiForceLogoutMessage(int userId, bool invalidClient = false)
        {
            UserId = userId;
            InvalidClient = invalidClient;
        }

        public int UserId { get; }

        public bool InvalidClient { get; }
    }

    /// <summary>
    /// The user's access token changed; a null token means the user has none now.
    /// </summary>
    public class ApiAccessTokenChangedMessage
    {
        public ApiAccessTokenChangedMessage(int userId, string accessToken = null)
        {
            UserId = userId;
            AccessToken = accessToken;
        }

        public int UserId { get; }

        public string AccessToken { get; }
    }

    /// <summary>
    /// The API rotated the user's refresh token.
    /// </summary>
    public class ApiRefreshTokenChangedMessage
    {
        public ApiRefreshTokenChangedMessage(int userId, string refreshToken)
        {
            UserId = userId;
            RefreshToken = refreshToken;
        }

        public int UserId { get; }

        public string RefreshToken { get; }
    }
}
