/*
 * Record modes for a route, Unspecified being the zero default.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum RouteRecordMode
    {
        Unspecified,
        TimeTrial,
        Normal
    }
}
