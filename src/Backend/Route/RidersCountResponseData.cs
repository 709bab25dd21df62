using System.Runtime.Serialization;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// How many riders are on a route right now.
    /// </summary>
    public class RidersCountResponseData
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }
    }
}
