/*
 * Handshake payload with version, protocol number and device name, mapped to lower-camel JSON keys
 * by Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
    public class CompAppHandshakeData
    {
        [JsonProperty("version")]
        public string Version { get; set; }
        
        [JsonProperty("protocol")]
        public int Protocol { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
    }
}
