/*
 * Sort keys for virtual partner lists, either Wattkg or Time.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum VirtualPartnerOrderBy
    {
        Wattkg,
        Time
    }
}
