/*
 * Route selection: three trial lengths ordered short to long, or Custom.
 */
namespace Sydenor.UI.Dashboard.Enums
{
    public enum RouteSelectionType
    {
        TrialShort,
        TrialMedium,
        TrialLong,
        Custom
    }
}
