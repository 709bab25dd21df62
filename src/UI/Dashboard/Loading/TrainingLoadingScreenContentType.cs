/*
 * Nine content kinds for a training loading screen, numbered zero to eight.
 */
namespace Sydenor.UI.Dashboard.Loading
{
    public enum TrainingLoadingScreenContentType
    {
        Drafting,
        Magnet,
        OmniMode,
        StravaSegments,
        AvatarCustomization,
        WorkoutFtp,
        ExperienceAndCoins,
        GarageShop,
        IntegrateSydenor
    }
}
