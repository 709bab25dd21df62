/*
 * Ten cache categories numbered zero to nine, with Routes first.
 */
namespace Sydenor.UI.DebugBar.Cache
{
    public enum CacheType
    {
        Routes,
        Workouts,
        Challenges,
        Activities,
        AR,
        User,
        Career,
        AvatarPartsMetadata,
        AvatarUserData,
        AvatarAssets
    }
}
