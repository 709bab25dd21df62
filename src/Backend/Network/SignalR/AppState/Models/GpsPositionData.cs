/*
 * Holds a longitude and latitude pair, written to JSON as "longitude" and "latitude".
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class GpsPositionData
    {
        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }
        
        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }
    }
}
