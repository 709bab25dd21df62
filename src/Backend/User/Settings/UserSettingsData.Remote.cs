/*
 * Holds the user settings outside the device-only set: route choice and last positions, display
 * and camera options, drafting unit, tutorial flags and test rider setup. The helper builds one of
 * these from the legacy settings and copies it back into them when the Ids match. It also makes a
 * change action that copies every field of one instance onto another. Property initializers and
 * the constructor give defaults, so an instance created before any data arrives already holds
 * usable values.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.UI.Training.Drafting;
namespace Sydenor.Backend.User.Settings
{
    [Serializable]
    public class UserSettingsDataRemote : BaseData
    {
        /// <summary>
        /// These lists repeat the legacy class's values with separate arrays. Editing one copy
        /// leaves the other as it was.
        /// </summary>
        public static readonly float[] RealityLevels = { 0.3f, 0.5f, 0.7f, 0.9f, 1f, 1.1f, 1.25f, 1.5f };
        internal static readonly double[] OvertakingDistancesCycling = { 2, 3, 4, 5, 6, 7 };
        public static readonly int[] SimulatorPowerValues = { 0, 50, 150, 200, 300, 500, 800, 1000 };
        public static readonly DraftingDisplayUnit[] DraftingDisplayUnitsVales = { DraftingDisplayUnit.Watt, DraftingDisplayUnit.Percent };
        public static readonly int[] GhostRiderCountValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        public static readonly int[] TestRiderCountValues = { 0, 1, 5, 10, 20, 30, 50, 100, 200, 500, 1000, 2000, 3000, 5000 };
        public static readonly int[] TestRiderCadenceValues = { 15, 25, 40, 50, 60, 70, 80, 90, 100 };


        public const float DefaultRealityLevel = 1f;
        public const double DefaultOvertakingDistanceCycling = 5;
        /// <summary>
        /// Unlike in the legacy class, these defaults are private, so code outside this class
        /// cannot read them by name.
        /// </summary>
        private const int DefaultGhostRiderCount = 3;
        private const int DefaultTestRiderCount = 0;
        private const int DefaultTestRiderPower = 200;
        private const int DefaultTestRiderCadence = 70;
        public const bool DefaultTestRiderConstantPower = false;

        public int SelectedRouteId { get; set; }
        /// <summary>
        /// Starts empty. The helper's change action replaces it with the source object's dictionary
        /// instance, while the legacy mappings give it a fresh copy.
        /// </summary>
        public Dictionary<int, double> RouteLastPositions { get; set; } = new Dictionary<int, double>();
        public bool RouteAutoPause { get; set; } = true;
        public float RealityLevel { get; set; } = DefaultRealityLevel;
        public bool ShowAltitudeDetail { get; set; } = true;
        public bool ShowNearbyRiders { get; set; } = true;
        public double OvertakingDistance { get; set; } = DefaultOvertakingDistanceCycling;
        public bool ShowSplitInfo { get; set; } = true;
        public bool SaveWarmupAndCooldownActivity { get; set; }
        public bool AllowPanorama { get; set; } = true;
        public PowerUnit PowerUnit { get; set; }
        public RiderCameraDistance RiderCameraDistance { get; set; } = RiderCameraDistance.Middle;
        public bool FollowLeader { get; set; }
        public bool ShowRouteHash { get; set; }
        public DraftingDisplayUnit DraftingDisplayUnit { get; set; } = DraftingDisplayUnit.Watt;
        public LastSelectedRouteFilters LastSelectedRouteFilter { get; set; }
        public bool SegmentationDone { get; set; }
        public bool DashboardTutorialCompleted { get; set; }
        public int GhostRiderCount { get; set; } = DefaultGhostRiderCount;
        public VideoPlayerPreference VideoPlayerPreference { get; set; }
        public bool LiveSegmentsEnabled { get; set; } = true;
        /// <summary>
        /// This property defaults to Hide. The legacy field has no initializer and starts at the
        /// enum's default value, so a new legacy object and a new remote one can differ here.
        /// </summary>
        public RiderLabelsVisibility RiderLabelsVisibility { get; set; } = RiderLabelsVisibility.Hide;
        public bool RideNextEnabled { get; set; } = true;
        public bool HideNetRiders { get; set; }
        public bool AutoCameraModeSwitch { get; set; } = true;
        public bool PersonalBestVirtualRider { get; set; }

        public int TestRiderCount { get; set; } = DefaultTestRiderCount;
        public int TestRiderPower { get; set; } = DefaultTestRiderPower;
        public TestRiderMode TestRiderMode { get; set; }
        public TestRidersMode TestRidersMode { get; set; }
        public TestRiderGender TestRiderGender { get; set; }
        public int TestRiderCadence { get; set; } = DefaultTestRiderCadence;
        public bool TestRiderConstantPower { get; set; } = DefaultTestRiderConstantPower;

        /// <summary>
        /// Creating the filter here means a new instance never starts with a null
        /// LastSelectedRouteFilter.
        /// </summary>
        public UserSettingsDataRemote()
        {
            LastSelectedRouteFilter = new LastSelectedRouteFilters();
        }
    }
}
