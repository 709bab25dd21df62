/*
 * Version check bit flags; the values are distinct powers of two, so they combine with |, e.g. 1|4
 * = 5.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum VersionCheckFlag : int
    {
        None = 0,
        CompProtocolVersion = 0x00000001,
        ArProtocolVersion = 0x00000002,
        CompVersion = 0x00000004,
        ArVersion = 0x00000008
    }
}
