/*
 * Event states as reported by the API, with explicit values 0 to 4.
 */
namespace Sydenor.Backend.Event
{
    public enum ApiEventStatus
    {
        Planned = 0,
        Entering = 1,
        Running = 2,
        Finished = 3,
        Active = 4
    }
}
