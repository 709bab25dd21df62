/*
 * Moves user settings between one all-in-one legacy object and a split form made of device-only
 * and remote parts, and stores and reads the remember-me token. The mapping methods build new
 * objects field by field. The two update methods write into the legacy object only when the Ids
 * match, and they return that same instance. The change action copies every remote field from a
 * captured instance onto whatever object it is applied to. ShouldUseLocalStorageForUserSettings
 * decides which DAO load and save pair the token methods use.
 */
using System;
using NLog;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.User.Settings
{
    internal static class UserSettingsDataHelper
    {
        /// <summary>
        /// The method captures remoteSettings and returns an action instead of copying at once. The
        /// copy happens each time the caller invokes the action, and it reads the captured object's
        /// values at that moment. RouteLastPositions and LastSelectedRouteFilter are assigned by
        /// reference. After the action runs, both objects share one dictionary and one filter, so a
        /// position added through either one shows in both.
        /// </summary>
        public static Action<UserSettingsDataRemote> PrepareChangeActionForRemoteSettings(UserSettingsDataRemote remoteSettings)
        {
            return (settings) =>
            {
                // Copying Id gives the target the source's identity, which matters later because
                // the legacy update methods act only on matching Ids.
                settings.Id = remoteSettings.Id;
                settings.SelectedRouteId = remoteSettings.SelectedRouteId;
                settings.RouteLastPositions = remoteSettings.RouteLastPositions;
                settings.RouteAutoPause = remoteSettings.RouteAutoPause;
                settings.RealityLevel = remoteSettings.RealityLevel;
                settings.ShowAltitudeDetail = remoteSettings.ShowAltitudeDetail;
                settings.ShowNearbyRiders = remoteSettings.ShowNearbyRiders;
                settings.OvertakingDistance = remoteSettings.OvertakingDistance;
                settings.ShowSplitInfo = remoteSettings.ShowSplitInfo;
                settings.SaveWarmupAndCooldownActivity = remoteSettings.SaveWarmupAndCooldownActivity;
                settings.AllowPanorama = remoteSettings.AllowPanorama;
                settings.PowerUnit = remoteSettings.PowerUnit;
                settings.RiderCameraDistance = remoteSettings.RiderCameraDistance;
                settings.FollowLeader = remoteSettings.FollowLeader;
                settings.ShowRouteHash = remoteSettings.ShowRouteHash;
                settings.DraftingDisplayUnit = remoteSettings.DraftingDisplayUnit;
                settings.LastSelectedRouteFilter = remoteSettings.LastSelectedRouteFilter;
                settings.SegmentationDone = remoteSettings.SegmentationDone;
                settings.DashboardTutorialCompleted = remoteSettings.DashboardTutorialCompleted;
                settings.GhostRiderCount = remoteSettings.GhostRiderCount;
                settings.VideoPlayerPreference = remoteSettings.VideoPlayerPreference;
                settings.LiveSegmentsEnabled = remoteSettings.LiveSegmentsEnabled;
                settings.RiderLabelsVisibility = remoteSettings.RiderLabelsVisibility;
                settings.RideNextEnabled = remoteSettings.RideNextEnabled;
                settings.HideNetRiders = remoteSettings.HideNetRiders;
                settings.AutoCameraModeSwitch = remoteSettings.AutoCameraModeSwitch;
                settings.PersonalBestVirtualRider = remoteSettings.PersonalBestVirtualRider;

                // The seven assignments here match the seven test rider properties of the remote
                // class. A property added there is carried only if it is also listed here and in
                // both legacy mappings.
                settings.TestRiderCount = remoteSettings.TestRiderCount;
                settings.TestRiderMode = remoteSettings.TestRiderMode;
                settings.TestRidersMode = remoteSettings.TestRidersMode;
                settings.TestRiderGender = remoteSettings.TestRiderGender;
                settings.TestRiderPower = remoteSettings.TestRiderPower;
                settings.TestRiderCadence = remoteSettings.TestRiderCadence;
                settings.TestRiderConstantPower = remoteSettings.TestRiderConstantPower;
            };
        }

        /// <summary>
        /// Builds a new local object from the Id and the device-only fields. LastSelectedRoadBike
        /// has no legacy source, so it stays null. LastAvatarSetup is the same instance as in
        /// legacyData, not a copy. A null legacyData throws NullReferenceException at the first
        /// property read.
        /// </summary>
        public static UserSettingsDataLocal MapLegacySettingToLocal(UserSettingsDataLegacy legacyData)
        {
            return new UserSettingsDataLocal()
            {
                Id = legacyData.Id,
                AppVersion = legacyData.AppVersion,
                RememberMe = legacyData.RememberMe,
                UIScale = legacyData.UIScale,
                AntEverUsed = legacyData.AntEverUsed,
                ShowAppUpdatedScreen = legacyData.ShowAppUpdatedScreen,
                LastAvatarSetup = legacyData.LastAvatarSetup,
            };
        }

        /// <summary>
        /// Builds a new remote object holding every remote field from the legacy one.
        /// RouteLastPositions is copied into a new dictionary, so later edits on either side stay
        /// separate. A null dictionary makes the Dictionary constructor throw
        /// ArgumentNullException. LastSelectedRouteFilter is still shared by reference. Legacy-only
        /// fields such as MapType and SelectedRouteIdRunning are dropped.
        /// </summary>
        public static UserSettingsDataRemote MapLegacySettingsToRemote(UserSettingsDataLegacy legacySettings)
        {
            return new UserSettingsDataRemote()
            {
                Id = legacySettings.Id,
                SelectedRouteId = legacySettings.SelectedRouteId,
                RouteLastPositions = new System.Collections.Generic.Dictionary<int, double>(legacySettings.RouteLastPositions),
                RouteAutoPause = legacySettings.RouteAutoPause,
                RealityLevel = legacySettings.RealityLevel,
                ShowAltitudeDetail = legacySettings.ShowAltitudeDetail,
                ShowNearbyRiders = legacySettings.ShowNearbyRiders,
                OvertakingDistance = legacySettings.OvertakingDistance,
                ShowSplitInfo = legacySettings.ShowSplitInfo,
                SaveWarmupAndCooldownActivity = legacySettings.SaveWarmupAndCooldownActivity,
                AllowPanorama = legacySettings.AllowPanorama,
                PowerUnit = legacySettings.PowerUnit,
                RiderCameraDistance = legacySettings.RiderCameraDistance,
                FollowLeader = legacySettings.FollowLeader,
                ShowRouteHash = legacySettings.ShowRouteHash,
                DraftingDisplayUnit = legacySettings.DraftingDisplayUnit,
                LastSelectedRouteFilter = legacySettings.LastSelectedRouteFilter,
                SegmentationDone = legacySettings.SegmentationDone,
                DashboardTutorialCompleted = legacySettings.DashboardTutorialCompleted,
                GhostRiderCount = legacySettings.GhostRiderCount,
                VideoPlayerPreference = legacySettings.VideoPlayerPreference,
                LiveSegmentsEnabled = legacySettings.LiveSegmentsEnabled,
                RiderLabelsVisibility = legacySettings.RiderLabelsVisibility,
                RideNextEnabled = legacySettings.RideNextEnabled,
                HideNetRiders = legacySettings.HideNetRiders,
                AutoCameraModeSwitch = legacySettings.AutoCameraModeSwitch,
                PersonalBestVirtualRider = legacySettings.PersonalBestVirtualRider,

                TestRiderCount = legacySettings.TestRiderCount,
                TestRiderMode = legacySettings.TestRiderMode,
                TestRidersMode = legacySettings.TestRidersMode,
                TestRiderGender = legacySettings.TestRiderGender,
                TestRiderPower = legacySettings.TestRiderPower,
                TestRiderCadence = legacySettings.TestRiderCadence,
                TestRiderConstantPower = legacySettings.TestRiderConstantPower
            };
        }

        /// <summary>
        /// Writes the device-only fields back into legacySettings in place and returns the same
        /// instance, so the argument and the result are one object. LastSelectedRoadBike is not
        /// written, because the legacy class has no field for it.
        /// </summary>
        public static UserSettingsDataLegacy UpdateLegacySettingsWithLocalSettings(UserSettingsDataLegacy legacySettings, UserSettingsDataLocal localSettings)
        {
            // An Id mismatch is not treated as an error. For example, with a legacy Id of 7 and a
            // local Id of 9, nothing changes, and the caller gets back the same object with no
            // sign that the update was skipped.
            if (legacySettings.Id != localSettings.Id)
                return legacySettings;

            legacySettings.AppVersion = localSettings.AppVersion;
            legacySettings.RememberMe = localSettings.RememberMe;
            legacySettings.UIScale = localSettings.UIScale;
            legacySettings.AntEverUsed = localSettings.AntEverUsed;
            legacySettings.LastAvatarSetup = localSettings.LastAvatarSetup;
            legacySettings.ShowAppUpdatedScreen = localSettings.ShowAppUpdatedScreen;
            
            return legacySettings;
        }

        /// <summary>
        /// Follows the same pattern as the local update, for the remote fields: it writes in place,
        /// returns the same instance, and changes nothing when the Ids differ.
        /// </summary>
        public static UserSettingsDataLegacy UpdateLegacySettingsWithRemoteSettings(UserSettingsDataLegacy legacySettings, UserSettingsDataRemote remoteSettings)
        {
            if (legacySettings.Id != remoteSettings.Id)
                return legacySettings;

            legacySettings.SelectedRouteId = remoteSettings.SelectedRouteId;
            // A new dictionary is made here so the legacy object does not share the remote
            // object's positions. LastSelectedRouteFilter below, by contrast, is assigned by
            // reference.
            legacySettings.RouteLastPositions = new System.Collections.Generic.Dictionary<int, double>(remoteSettings.RouteLastPositions);
            legacySettings.RouteAutoPause = remoteSettings.RouteAutoPause;
            legacySettings.RealityLevel = remoteSettings.RealityLevel;
            legacySettings.ShowAltitudeDetail = remoteSettings.ShowAltitudeDetail;
            legacySettings.ShowNearbyRiders = remoteSettings.ShowNearbyRiders;
            legacySettings.OvertakingDistance = remoteSettings.OvertakingDistance;
            legacySettings.ShowSplitInfo = remoteSettings.ShowSplitInfo;
            legacySettings.SaveWarmupAndCooldownActivity = remoteSettings.SaveWarmupAndCooldownActivity;
            legacySettings.AllowPanorama = remoteSettings.AllowPanorama;
            legacySettings.PowerUnit = remoteSettings.PowerUnit;
            legacySettings.RiderCameraDistance = remoteSettings.RiderCameraDistance;
            legacySettings.FollowLeader = remoteSettings.FollowLeader;
            legacySettings.ShowRouteHash = remoteSettings.ShowRouteHash;
            legacySettings.DraftingDisplayUnit = remoteSettings.DraftingDisplayUnit;
            legacySettings.LastSelectedRouteFilter = remoteSettings.LastSelectedRouteFilter;
            legacySettings.SegmentationDone = remoteSettings.SegmentationDone;
            legacySettings.DashboardTutorialCompleted = remoteSettings.DashboardTutorialCompleted;
            legacySettings.GhostRiderCount = remoteSettings.GhostRiderCount;
            legacySettings.VideoPlayerPreference = remoteSettings.VideoPlayerPreference;
            legacySettings.LiveSegmentsEnabled = remoteSettings.LiveSegmentsEnabled;
            legacySettings.RiderLabelsVisibility = remoteSettings.RiderLabelsVisibility;
            legacySettings.RideNextEnabled = remoteSettings.RideNextEnabled;
            legacySettings.HideNetRiders = remoteSettings.HideNetRiders;
            legacySettings.AutoCameraModeSwitch = remoteSettings.AutoCameraModeSwitch;
            legacySettings.PersonalBestVirtualRider = remoteSettings.PersonalBestVirtualRider;

            legacySettings.TestRiderCount = remoteSettings.TestRiderCount;
            legacySettings.TestRiderMode = remoteSettings.TestRiderMode;
            legacySettings.TestRidersMode = remoteSettings.TestRidersMode;
            legacySettings.TestRiderGender = remoteSettings.TestRiderGender;
            legacySettings.TestRiderPower = remoteSettings.TestRiderPower;
            legacySettings.TestRiderCadence = remoteSettings.TestRiderCadence;
            legacySettings.TestRiderConstantPower = remoteSettings.TestRiderConstantPower;

            return legacySettings;
        }

        /// <summary>
        /// Sets the token on the settings object chosen by the build config, then saves that object
        /// through the matching DAO call. The two branches differ only in which load and save pair
        /// they use.
        /// </summary>
        public static void SaveRememberMeData(UserDao dao, int userId, string encryptedToken, IBuildConfig buildConfig)
        {
            if (ShouldUseLocalStorageForUserSettings(buildConfig))
            {
                var settings = dao.LoadLegacySettings(userId);
                // When no settings are stored for userId, the token is dropped with a warning and
                // nothing is saved. The method has no return value that would tell the caller this
                // happened.
                if (settings == null)
                {
                    Log.Warn("SaveRememberMeData settings is null, should not happen.");
                    return;
                }
                
                // Overwrites any token already stored. A null encryptedToken is assigned as is.
                settings.RememberMe = encryptedToken;
                dao.SaveLegacySettings(settings);
            }
            else
            {
                var settings = dao.LoadSettings(userId);
                if (settings == null)
                {
                    Log.Warn("SaveRememberMeData settings is null, should not happen.");
                    return;
                }

                settings.RememberMe = encryptedToken;
                dao.SaveSettings(settings);
            }
        }

        /// <summary>
        /// Reads through the same load call that SaveRememberMeData uses for the same build config.
        /// Through the null-conditional access, it returns null when no settings exist for userId,
        /// and also when the stored token is itself null.
        /// </summary>
        public static String LoadRememberMe(UserDao dao, int userId, IBuildConfig buildConfig)
        {
            if (ShouldUseLocalStorageForUserSettings(buildConfig))
            {
                var settings = dao.LoadLegacySettings(userId);
                return settings?.RememberMe;
            }
            else
            {
                var settings = dao.LoadSettings(userId);
                return settings?.RememberMe;
            }
        }
        
        /// <summary>
        /// Returns buildConfig.IsWin. A true value sends the token through LoadLegacySettings and
        /// SaveLegacySettings, and false sends it through LoadSettings and SaveSettings. A null
        /// buildConfig throws NullReferenceException.
        /// </summary>
        public static bool ShouldUseLocalStorageForUserSettings(IBuildConfig buildConfig)
        {
            return buildConfig.IsWin;
        }

        /// <summary>
        /// Static field initializers run before Log is first read, so the warnings in
        /// SaveRememberMeData can use it even though it is declared last.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
