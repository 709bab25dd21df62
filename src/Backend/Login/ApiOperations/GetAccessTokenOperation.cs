/*
 * Builds an OAuth2 password-grant request from a username and password, which BaseTokenOperation
 * posts and parses.
 */
using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Api.OAuth2;
using PeldaRia.Utils.Security;

namespace Sydenor.Backend.Login.ApiOperations
{
    public class GetAccessTokenOperation : BaseTokenOperation
    {
        /// <summary>
        /// Uses the built-in client ID and the ClientSecret constant passed through
        /// SimpleCryptor.DecryptAscii.
        /// </summary>
        public GetAccessTokenOperation(string username, string password, 
                                       CancellationToken cancellationToken = default) 
            : base(cancellationToken)
        {
            var subData = new Dictionary<string, string>
            {
                {"grant_type", "password"},
                {"username",  username },
                {"password",  password},
                {"client_id", "CLIENT_ID_PLACEHOLDER"},
                {"client_secret", SimpleCryptor.DecryptAscii(ClientSecret)},
                {"scope", Scope}
            };

            SetUrlFormBody(subData);
        }
        
        /// <summary>
        /// Takes the client ID, secret and scope from config instead. The secret is sent as given,
        /// without DecryptAscii, and a null config throws NullReferenceException.
        /// </summary>
        public GetAccessTokenOperation(string username, string password, 
                                       OAuth2Config config, 
                                       CancellationToken cancellationToken = default) 
            : base(cancellationToken)
        {
            var subData = new Dictionary<string, string>
            {
                {"grant_type", "password"},
                {"username",  username },
                {"password",  password},
                {"client_id", config.ClientId},
                {"client_secret", config.ClientSecret},
                {"scope", config.Scope}
            };

            SetUrlFormBody(subData);
        }
    }
}
