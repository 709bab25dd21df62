/*
 * Maps feature-flag names sent by the API to FeatureFlag members. Names the app does not know
 * become Unknown instead of throwing.
 */
namespace Sydenor.Backend.Feature
{
    public static class FeatureFlagExtension
    {
        /// <summary>
        /// The match is exact and case-sensitive. Some API names differ from the member they map
        /// to; for example "videoPlayerWithHLSv28" gives VideoPlayerWithHLS, so renaming a member
        /// does not change the name the server must send.
        /// </summary>
        public static FeatureFlag ParseFlag(string flag)
        {
            switch (flag)
            {
                case "sydenorVideoPlayer":
                    return FeatureFlag.SydenorVideoPlayer;
                
                case "sydenorVideoPlayerV2":
                    return FeatureFlag.SydenorVideoPlayerV2;

                case "loginWithEmailOnly":
                    return FeatureFlag.LoginWithEmailOnly;

                case "newActivityUpload":
                    return FeatureFlag.NewActivityUpload;
                
                case "brazeSydenorAppIntegration":
                    return FeatureFlag.BrazeIntegration;
                
                case "newActivityUploadV2":
                    return FeatureFlag.NewActivityUploadV2;
                
                case "instantRideDashboardTile":
                    return FeatureFlag.InstantRideDashboardTile;

                case "videoAdaptiveQuality":
                    return FeatureFlag.VideoAdaptiveQuality;

                case "workoutTrainingPlans":
                    return FeatureFlag.WorkoutTrainingPlans;

                case "videoPlayerWithHLSv28":
                    return FeatureFlag.VideoPlayerWithHLS;

                case "workoutTile":
                    return FeatureFlag.WorkoutTile;

                case "levelUpScreenshots":
                    return FeatureFlag.LevelUpScreenshots;

                case "newRouteSplitResultEndpoint":
                    return FeatureFlag.NewRouteSplitResultEndpoint;

                case "personalRecords":
                    return FeatureFlag.PersonalRecords;
                
                case "newAnimator":
                    return FeatureFlag.NewAnimator;

                case "experimentalQualityLevels":
                    return FeatureFlag.ExperimentalQualityLevels;

                // Every unknown name collapses to the same Unknown member, so a sorted set built
                // from several unknown names holds Unknown only once.
                default:
                    return FeatureFlag.Unknown;
            }
        }
    }
}
