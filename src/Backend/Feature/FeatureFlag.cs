namespace Sydenor.Backend.Feature
{
    /// <summary>
    /// Implicit values from Unknown = 0. Inserting a member renumbers every flag after it, so add
    /// new ones at the end.
    /// </summary>
    public enum FeatureFlag
    {
        Unknown,

        // Tools
        Backtrace,

        // Video
        SydenorVideoPlayer,
        
        // Authentication
        LoginWithEmailOnly,
        
        // Activity uploading
        NewActivityUpload,
        
        // Braze: Mobile analytics
        BrazeIntegration,
        
        // Activity uploading V2
        NewActivityUploadV2,
        
        // Video V2
        SydenorVideoPlayerV2,
        
        // Training Plans
        InstantRideDashboardTile,
        
        // Video V3
        VideoAdaptiveQuality,
        WorkoutTrainingPlans,
        
        VideoPlayerWithHLS,
        
        // Training Plans Phase 2 
        WorkoutTile,

        /// <summary>
        /// Values past this point continue counting on from VideoPlayerWithHLS and WorkoutTile.
        /// </summary>
        LevelUpScreenshots,

        NewRouteSplitResultEndpoint,

        PersonalRecords,

        NewAnimator,

        ExperimentalQualityLevels
    }
}
