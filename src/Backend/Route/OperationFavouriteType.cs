/*
 * Whether a favourite operation adds or removes an item.
 */
namespace Sydenor.Backend.Route
{
    public enum OperationFavouriteType
    {
        Add, Remove
    }
}
