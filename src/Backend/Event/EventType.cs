namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Enum for types of event.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Type of event that is race.
        /// </summary>
        Race,

        /// <summary>
        /// Type of event that is group ride.
        /// </summary>
        GroupRide
    }
}
