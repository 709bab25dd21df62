/*
 * Registers the user for one event by sending its id, and an optional password, to the register
 * endpoint with POST. The unregister operation reuses these parameters.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using System.Net.Http;

namespace Sydenor.Backend.Event
{
    public class ApiOperationEventRegister : ApiOperation
    {
        protected readonly int id;
        public string Password = null;

        public ApiOperationEventRegister(int id, ApiManager apiManager = null) : base(apiManager)
        {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/event/register";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["id"] = id.ToString();
            // When no password was set, the password key is left out entirely.
            if (Password != null)
                p["password"] = Password; 
        }
    }
}
