/*
 * Route training facts read for analytics: video availability, multiplayer connection limitation,
 * power availability ratio, and drafting and tutorial flags.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public interface IRouteActivityAnalyticsData
    {
        RouteTraining Training { get; }

        bool VideoAvailable { get; }
        
        MPCommon.Messages.ConnectionLimitationStatus ConnectionLimitation { get; }

        double GetPowerAvailableRatio();

        bool DraftingEnabled { get; }
        
        bool TutorialMode { get; }
    }
}
