/*
 * Groups a CompAppState status, device info and a VersionCheckFlag. It has no JsonProperty
 * attributes, so if it is serialized with Json.NET, the property names are used as written.
 */
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class ConnectionStateData
    {
        public CompAppState Status { get; set; }

        public CompAppDeviceInfoData DeviceInfo { get; set; }

        public VersionCheckFlag VersionCheckFlag { get; set; }
    }
}
