using System.Runtime.Serialization;

namespace Sydenor.Backend.Common.Misc.GeoIp
{
    /// <summary>
    /// Where the API places the device's IP address.
    /// </summary>
    public class GeoIpData
    {
        /// <summary>
        /// ISO 3166 two-letter country code.
        /// </summary>
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }
    }
}
