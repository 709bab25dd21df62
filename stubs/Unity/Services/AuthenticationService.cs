// Stand-in for Unity Authentication (Unity.Services.Authentication): the service is unreachable, so
// the player stays signed out and a sign-in fails.
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    /// <summary>Raised when a sign-in request fails.</summary>
    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(int errorCode, string message) : base(errorCode, message)
        {
        }
    }

    /// <summary>The player's sign-in with the services.</summary>
    public class AuthenticationService
    {
        /// <summary>Error code of a request that could not reach the service.</summary>
        private const int NetworkError = 2;

        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn { get; private set; }

        /// <summary>Null while signed out.</summary>
        public string PlayerId { get; private set; }

        /// <summary>Fails as a request that could not reach the service.</summary>
        public Task SignInAnonymouslyAsync()
        {
            return Task.FromException(new AuthenticationException(NetworkError, "The authentication service cannot be reached"));
        }

        public void SignOut(bool clearCredentials)
        {
            IsSignedIn = false;
            PlayerId = null;
        }

        public void ClearSessionToken()
        {
        }
    }
}
