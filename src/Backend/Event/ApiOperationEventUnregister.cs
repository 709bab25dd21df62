/*
 * Unregisters from an event using the same endpoint and parameters as registering, but with
 * DELETE.
 */
using System.Net.Http;

namespace Sydenor.Backend.Event
{
    public class ApiOperationEventUnregister : ApiOperationEventRegister
    {
        public ApiOperationEventUnregister(int id) : base(id)
        {
        }

        protected override HttpMethod HttpMethod => HttpMethod.Delete;
    }
}
