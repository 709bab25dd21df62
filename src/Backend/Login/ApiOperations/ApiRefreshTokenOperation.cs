/*
 * Builds an OAuth2 refresh_token grant request; BaseTokenOperation supplies the POST target,
 * response parsing and validators.
 */
using System.Collections.Generic;
using System.Threading;
using PeldaRia.Utils.Security;

namespace Sydenor.Backend.Login.ApiOperations
{
    public class ApiRefreshTokenOperation : BaseTokenOperation
    {
        public ApiRefreshTokenOperation(string refreshToken, CancellationToken cancellationToken = default) 
            : base(cancellationToken)
        {
                       // Form fields for the token endpoint; client_secret is the ClientSecret
                       // constant passed through SimpleCryptor.DecryptAscii.
                       var subData = new Dictionary<string, string>
            {
                {"grant_type", "refresh_token"},
                {"refresh_token", refreshToken},
                {"client_id", "CLIENT_ID_PLACEHOLDER"},
                {"client_secret", SimpleCryptor.DecryptAscii(ClientSecret)},
                {"scope", Scope}
            };

            SetUrlFormBody(subData);
        }
    }
}
