/*
 * Posts this device's id and name to the member's device list and reports success as a bool from
 * the HTTP status alone.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Records this device (its id and name) in the member's device history; true when the API
    /// accepted it.
    /// </summary>
    public class SetUserDeviceHistoryApiGatewayOperation : BaseAuthApiGatewayOperation<bool>
    {
        public SetUserDeviceHistoryApiGatewayOperation(string deviceId, string deviceName)
            : base(HttpMethod.Post, "/users/me/devices", CancellationToken.None)
        {
            // The body is built and set here, so it is ready before the operation is sent; the
            // request cannot be cancelled.
            SetStringBody(fastJSON.JSON.ToJSON(new DeviceHistoryData { DeviceId = deviceId, DeviceName = deviceName }), "application/json");
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // True only for a 2xx status; a null response gives false instead of throwing.
            return Task.FromResult(response != null && response.IsSuccessStatusCode);
        }

        /// <summary>
        /// Its two properties carry the JSON names deviceId and deviceName through DataMember
        /// attributes.
        /// </summary>
        private class DeviceHistoryData
        {
            [System.Runtime.Serialization.DataMember(Name = "deviceId")]
            public string DeviceId { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "deviceName")]
            public string DeviceName { get; set; }
        }
    }
}
