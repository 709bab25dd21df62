namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Mode of group ride.
    /// </summary>
    public enum GroupRideMode
    {
        /// <summary>
        /// Mode that doesn't alter calculation model.
        /// </summary>
        Reality,

        /// <summary>
        /// Mode that uses different models for calculation model.
        /// It helps each rider to gather near each other.
        /// </summary>
        Magnet
    }
}
