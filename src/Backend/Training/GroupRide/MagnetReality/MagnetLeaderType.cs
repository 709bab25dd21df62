/*
 * Kinds of magnet leader: a network rider or a virtual rider.
 */
namespace Sydenor.Backend.Training.GroupRide.MagnetReality
{
    public enum MagnetLeaderType
    {
        NetRiderMagnet,
        VirtualRiderMagnet
    }
}
