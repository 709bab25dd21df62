/*
 * Ascending or descending sort direction for virtual partner lists.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
	public enum VirtualPartnerOrderDirection
	{
		Ascending,
		Descending
	}
}
