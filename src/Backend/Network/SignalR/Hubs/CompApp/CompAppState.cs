/*
 * Connection state of the CompApp hub; Unknown is the default value.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum CompAppState {
        Unknown,
        Connected,
        Disconnected,
    }
}
