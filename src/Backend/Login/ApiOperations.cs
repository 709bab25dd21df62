/*
 * Defines three backend API operations: a PUT that activates an account, a sign-up request that
 * adds client credentials to the user fields its base class posts, and a username availability
 * check that returns a boolean.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Login
{
    internal class ApiOperationActivateAccount : ApiOperation
    {
        protected override HttpMethod HttpMethod => HttpMethod.Put;
        protected override string Uri => "/user/socials/activateaccount";

        public ApiOperationActivateAccount() : base(null)
        {
        }
    }
    
    internal class ApiOperationSignUp : ApiOperationPostUser
    {
        public ApiOperationSignUp(string userName, string email, string password) : base(userName, email, password)
        {
        }

        protected override string Uri => "/user/signin/create";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Base parameters are set first, so client_id and client_secret are added next to them
            // and replace any keys with the same names.
            base.SetUpParameters(p);
            p["client_id"] = apiManager.Config.ClientId;
            p["client_secret"] = apiManager.Config.ClientSecret;
        }
    }

    public class ApiOperationUsernameAvailability : ApiOperation<bool>
    {
        public readonly string Username;
        
        protected override string Uri => "user/nickavailable";

        public ApiOperationUsernameAvailability(string username) : base(null)
        {
            Username = username;
        }

        protected override void SetUpParameters(IDictionary<string, string> p) {
            p["username"] = Username;
        }
        
        protected override bool ParseResult(object obj)
        {
            // If the result text is not "true" or "false" in any letter case, TryParse fails and
            // leaves result false, so the operation returns false.
            bool.TryParse(obj.ToString(), out var result);
            return result;
        }
    }
}
