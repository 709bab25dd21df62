/*
 * A rider's status within an event, with explicit values from Unknown (0) to 6.
 */
namespace Sydenor.Backend.Event
{
    public enum EventRiderStatus
    {
        Unknown = 0,
        Registered = 1,
        Waiting = 2,
        Running = 3,
        Finished = 4,
        Dnf = 5,
        Dns = 6,
    }
}
