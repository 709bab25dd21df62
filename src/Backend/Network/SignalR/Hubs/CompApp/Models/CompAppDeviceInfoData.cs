/*
 * Device details (version, device name, protocol number), with external names given by DataMember
 * attributes.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
    public class CompAppDeviceInfoData
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }
        
        [DataMember(Name = "protocol")]
        public int Protocol { get; set; }
    }
}
