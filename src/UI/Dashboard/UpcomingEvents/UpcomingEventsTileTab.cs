/*
 * Tile tabs Race, GroupRide and PacedRide; Race is zero.
 */
namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    public enum UpcomingEventsTileTab
    {
        Race,
        GroupRide,
        PacedRide
    }
}
