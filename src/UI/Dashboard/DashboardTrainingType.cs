/*
 * Dashboard training kind, Route as zero or OnlineRace.
 */
namespace Sydenor.UI.Dashboard
{
    public enum DashboardTrainingType
    {
        Route,
        OnlineRace
    }
}
