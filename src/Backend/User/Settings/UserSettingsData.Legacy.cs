/*
 * Holds every user setting in one serializable object, together with the choice lists and defaults
 * used to fill it. The helper in this namespace splits an instance into a device-only part and a
 * remote part. It copies those parts back into the instance when the Ids match. When the build
 * config reports IsWin, it also reads and writes the remember-me token through this object. Field
 * initializers and the constructor give a new instance its defaults, so it is usable without
 * further setup.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.UI.Training.Drafting;

namespace Sydenor.Backend.User.Settings
{
    [Serializable]
    public class UserSettingsDataLegacy : BaseData
    {
        /// <summary>
        /// These are fixed choice lists kept next to the fields they describe. Nothing in this
        /// class checks that a stored value is one of the entries, so a UIScale of 1.05 set from
        /// outside is kept as is.
        /// </summary>
        public static readonly float[] UiScaleValues = { 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };
        public static readonly float[] RealityLevels = { 0.3f, 0.5f, 0.7f, 0.9f, 1f, 1.1f, 1.25f, 1.5f };
        public static readonly int[] SimulatorPowerValues = { 0, 50, 150, 200, 300, 500, 800, 1000 };
        public static readonly DraftingDisplayUnit[] DraftingDisplayUnitsVales = { DraftingDisplayUnit.Watt, DraftingDisplayUnit.Percent };
        public static readonly int[] GhostRiderCountValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        public static readonly int[] TestRiderCountValues = { 0, 1, 5, 10, 20, 30, 50, 100, 200, 500, 1000, 2000, 3000, 5000 };
        public static readonly int[] TestRiderCadenceValues = { 15, 25, 40, 50, 60, 70, 80, 90, 100 };

        internal static readonly double[] OvertakingDistancesCycling = { 2, 3, 4, 5, 6, 7 };
        [Obsolete]
        internal static readonly double[] OvertakingDistancesRunning = { 1, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 5 };

        /// <summary>
        /// Each default is an entry in its list above: 0 in TestRiderCountValues, 3 in
        /// GhostRiderCountValues, 200 in SimulatorPowerValues, 70 in TestRiderCadenceValues, 1 in
        /// RealityLevels, 5 in the cycling distances and 3 in the running ones.
        /// </summary>
        public const int DefaultTestRiderCount = 0;
        public const int DefaultGhostRiderCount = 3;
        public const int DefaultTestRiderPower = 200;
        public const int DefaultTestRiderCadence = 70;
        public const float DefaultUiScale = 1.0f;
        public const float DefaultRealityLevel = 1f;
        public const double DefaultOvertakingDistanceCycling = 5;
        public const bool DefaultTestRiderConstantPower = false;
        [Obsolete]
        public const double DefaultOvertakingDistanceRunning = 3;

        public string AppVersion;
        public string RememberMe;
        /// <summary>
        /// Starts as an empty dictionary, so positions can be added without a null check. Both
        /// legacy mappings in the helper copy it into a new dictionary rather than sharing it.
        /// </summary>
        public Dictionary<int, double> RouteLastPositions = new Dictionary<int, double>();
        public int SelectedRouteId;
        /// <summary>
        /// This field exists only in the legacy class, like GraphicScale, VideoSmoothing, MapType,
        /// the map camera fields, MapTerrain, AutoLoopTraining and OvertakingDistanceRunning. None
        /// of the helper's mappings carry these fields, so they keep whatever value the legacy
        /// object already holds.
        /// </summary>
        public int SelectedRouteIdRunning;
        public bool RouteAutoPause = true;
        public float RealityLevel = DefaultRealityLevel;
        public float GraphicScale;
        public float UIScale = DefaultUiScale;
        public bool ShowAltitudeDetail = true;
        public bool ShowNearbyRiders = true;
        public double OvertakingDistance = DefaultOvertakingDistanceCycling;
        /// <summary>
        /// Initialized from an obsolete constant. The local and remote classes have no running
        /// distance, so this value is never copied to or from them.
        /// </summary>
        public double OvertakingDistanceRunning = DefaultOvertakingDistanceRunning;
        public bool ShowSplitInfo = true;
        public bool VideoSmoothing;
        public bool SaveWarmupAndCooldownActivity;
        public bool AllowPanorama = true;
        public MapType MapType;
        public float MapCameraDistance;
        public float MapCameraAngle;
        public bool MapTerrain;
        public bool AutoLoopTraining;
        public PowerUnit PowerUnit;
        public RiderCameraDistance RiderCameraDistance = RiderCameraDistance.Middle;
        public bool FollowLeader;
        public DraftingDisplayUnit DraftingDisplayUnit = DraftingDisplayUnit.Watt;
        public bool AntEverUsed;
        public bool ShowRouteHash;
        public LastSelectedRouteFilters LastSelectedRouteFilter;
        public bool SegmentationDone;
        public bool DashboardTutorialCompleted;
        public int GhostRiderCount = DefaultGhostRiderCount;
        public VideoPlayerPreference VideoPlayerPreference;
        public bool LiveSegmentsEnabled = true;
        public RiderLabelsVisibility RiderLabelsVisibility;
        public bool RideNextEnabled = true;
        public bool HideNetRiders;
        public bool AutoCameraModeSwitch = true;
        public bool PersonalBestVirtualRider;
        public UserAvatarSetup LastAvatarSetup;
        public bool ShowAppUpdatedScreen;
        public int TestRiderCount = DefaultTestRiderCount;
        public int TestRiderPower = DefaultTestRiderPower;
        public TestRiderMode TestRiderMode;
        public TestRidersMode TestRidersMode;
        public TestRiderGender TestRiderGender;
        public int TestRiderCadence = DefaultTestRiderCadence;
        public bool TestRiderConstantPower = DefaultTestRiderConstantPower;

        /// <summary>
        /// Creating the filter here means a new instance never starts with a null
        /// LastSelectedRouteFilter.
        /// </summary>
        public UserSettingsDataLegacy()
        {
            LastSelectedRouteFilter = new LastSelectedRouteFilters();
        }
    }
}
