/*
 * Rider label visibility: Unset by default, else shown or hidden.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderLabelsVisibility
    {
        Unset,
        Show,
        Hide
    }
}
