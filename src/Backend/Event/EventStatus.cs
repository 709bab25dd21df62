/*
 * Event states. Unknown is 0, so Planned is 1 here but 0 in ApiEventStatus.
 */
namespace Sydenor.Backend.Event
{
    public enum EventStatus
    {
        Unknown = 0,
        Planned = 1,
        Entering = 2,
        Running = 3,
        Finished = 4,
    }
}
