/*
 * Connection message pairing an app state with the device info reported by that device; both are
 * read-only after construction.
 */
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppConnectionMessage
    {
        public CompAppDeviceInfoData Data { get; }
        public CompAppState Action { get; }

        public CompAppConnectionMessage(CompAppState action, CompAppDeviceInfoData data)
        {
            Data = data;
            Action = action;
        }
    }
}
