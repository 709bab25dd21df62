/*
 * Names the request queues; explicit values keep each member's number fixed even if members are
 * reordered.
 */
namespace Sydenor.Backend.Http.RequestManager
{
    public enum QueueId
    {
        Main = 0,
        Videos = 1,
        Activities = 2,
        Jerseys = 3,
        Models = 4,
        Panoramas = 5,
        ServiceRequests = 6,
        NetworkChecking = 7
    }
}
