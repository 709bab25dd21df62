// Stand-in for SnowplowTracker.Enums: how the emitter reaches the collector and which
// platform the tracker reports.
namespace SnowplowTracker.Enums
{
    public enum HttpMethod
    {
        GET,
        POST
    }

    public enum HttpProtocol
    {
        HTTP,
        HTTPS
    }

    /// <summary>
    /// The platform sent as the "p" field: mob, pc, tv or app.
    /// </summary>
    public enum DevicePlatforms
    {
        Mobile,
        Desktop,
        ConnectedTV,
        General
    }
}
