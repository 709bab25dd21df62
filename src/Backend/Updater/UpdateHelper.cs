/*
 * Runs one-time data migrations when the app version changes, once for the app as a whole and once
 * for the current user. Each check reads the last stored version and the current one. A configured
 * fake value can replace either, and a missing stored version falls back to "0". When
 * VersionComparer reports any difference, including a downgrade, a dispatcher picks migration
 * steps by comparing the old version against fixed thresholds. Most steps catch and log their own
 * exceptions so later steps still run. Afterwards the current version is stored even if the
 * dispatcher threw, so the steps are not retried on later launches unless the version changes
 * again.
 */
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AR;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Http;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Translation;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Career;

namespace Sydenor.Backend.Updater
{
    public static class UpdateHelper
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private const string DefaultOldVersion = "0";

        /// <summary>
        /// The app-level check reads and stores the version in AppSettingsData.
        /// </summary>
        public static void CheckAppVersionChanged()
        {
            (string currentVersion, string oldVersion) = GetVersions(@global: true);

            if (VersionComparer.Compare(currentVersion, oldVersion) != 0)
            {
                try
                {
                    OnAppVersionChanged(currentVersion, oldVersion);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error updating version for app from " + oldVersion + " to " + currentVersion + ": " + e.Message);
                }
                IoC.Get<AppSettingsManager>().Save(delegate(AppSettingsData s)
                {
                    s.AppVersion = currentVersion;
                });
            }
            // This runs on every call, not only after a version change, so the jersey cache
            // directory is emptied and removed at every check.
            TryRemoveJerseysCache();
        }

        /// <summary>
        /// Per-user counterpart of CheckAppVersionChanged; it needs a current user from
        /// IUserManager, and the stored version lives in that user's local settings.
        /// </summary>
        public static void CheckAppVersionChangedForUser()
        {
            IUserManager userManager = IoC.Get<IUserManager>();
            int userId = userManager.GetUser().Id;
            (string currentVersion, string oldVersion) = GetVersions(@global: false);
            if (VersionComparer.Compare(currentVersion, oldVersion) != 0)
            {
                try
                {
                    OnAppVersionChangedForUser(currentVersion, oldVersion);
                }
                catch (Exception e)
                {
                    Log.Error(e, $"Error updating version for user {userId} from {oldVersion} to {currentVersion}: {e.Message}");
                }
                // The version and the updated-screen flag are saved in two separate Save calls,
                // both after the migrations, so the flag is raised even when a migration threw.
                userManager.Save(delegate(UserSettingsDataLocal s)
                {
                    s.AppVersion = currentVersion;
                });
                userManager.Save(delegate(UserSettingsDataLocal s)
                {
                    s.ShowAppUpdatedScreen = true;
                });
            }
        }

        private static void OnAppVersionChanged(string newVersion, string oldVersion)
        {
            Log.Info("App version changed from " + oldVersion + " to " + newVersion);
            LogOnceExtension.ClearApp();
            // Compare("1.1.0", old) > 0 means old is below 1.1.0; a first run has no stored
            // version, so old is "0" and this step runs then too.
            if (VersionComparer.Compare("1.1.0", oldVersion) > 0)
            {
                TryUpdateForRunningSupport();
            }
            // The first test excludes old version "0", so a fresh install keeps its language. Old
            // "1.5.0" switches to English, while old "0" or "1.6.3" does not.
            if (VersionComparer.Compare(oldVersion, "0") != 0 && VersionComparer.Compare("1.6.3", oldVersion) > 0)
            {
                TrySetEnglishLang();
            }
            if (VersionComparer.Compare(oldVersion, "2.1.0") < 0)
            {
                TryCleanI18nResourcesCache();
                TryClearJerseysCache();
            }
            // Only a crossing of 2.10.0 matches. Old "2.9.5" to new "2.10.0" compares 9 < 10
            // numerically and runs, while a move from "2.10.0" to "2.9.5" fails the second test.
            if (VersionComparer.Compare(oldVersion, "2.10.0") < 0 && VersionComparer.Compare(newVersion, "2.10.0") >= 0)
            {
                TryCleanVersionInfoCache();
                TryCleanCustomerCareCache();
            }
        }

        /// <summary>
        /// Moves settings stored in the legacy combined format into separate local and remote
        /// settings. Local settings are written straight through UserDao, while remote ones are
        /// applied as a change action through IUserManager. Nothing happens when no legacy settings
        /// exist. There is no try/catch here, so an exception propagates to
        /// CheckAppVersionChangedForUser and skips the remaining steps of that pass.
        /// </summary>
        private static void SplitUserSettingsData()
        {
            IUserManager userManager = IoC.Get<IUserManager>();
            UserDao userDataHelper = IoC.Get<UserDao>();
            int userId = userManager.GetUser().Id;
            UserSettingsDataLegacy legacySettings = userDataHelper.LoadLegacySettings(userId);
            if (legacySettings != null)
            {
                UserSettingsDataLocal newLocalSettings = UserSettingsDataHelper.MapLegacySettingToLocal(legacySettings);
                userDataHelper.SaveSettings(newLocalSettings);
                Action<UserSettingsDataRemote> remoteSettingsChangeAction = UserSettingsDataHelper.PrepareChangeActionForRemoteSettings(
                    UserSettingsDataHelper.MapLegacySettingsToRemote(legacySettings));
                userManager.Save(remoteSettingsChangeAction);
            }
        }

        private static void OnAppVersionChangedForUser(string newVersion, string oldVersion)
        {
            IBuildConfig buildConfig = IoC.Get<IBuildConfig>();
            Log.Info("App version changed for user from " + oldVersion + " to " + newVersion);
            LogOnceExtension.ClearUser();

            // Splitting runs first, so the later steps and the final sanitizing read settings in
            // the split layout.
            if (!UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig) && VersionComparer.Compare("2.29.0", oldVersion) > 0)
            {
                SplitUserSettingsData();
            }
            if (VersionComparer.Compare("0.11.1", oldVersion) > 0)
            {
                TryCleanRoutesCache();
            }
            if (VersionComparer.Compare("0.12.3", oldVersion) > 0)
            {
                TryClearArCache();
            }
            if (VersionComparer.Compare(oldVersion, "2.1.0") < 0)
            {
                TryUpdateUserTo_2_1_0();
            }
            // These tests use <= rather than <, so a user coming from exactly 2.2.0 (or 2.28.0
            // below) is also migrated.
            if (VersionComparer.Compare(oldVersion, "2.2.0") <= 0)
            {
                TryReorganizeCareerStorage();
            }
            if (VersionComparer.Compare(oldVersion, "2.28.0") <= 0)
            {
                TryCleanRoutesCache();
            }
            // This runs on every user version change, whatever the old version was.
            TrySanitizeUserSettingsData();
        }

        private static (string, string) GetVersions(bool global)
        {
            string currentVersion = GetCurrentVersion();
            string oldVersion = GetLastRunVersion(global);
            return (currentVersion, oldVersion);
        }

        /// <summary>
        /// When AppConfig.FakeLastRunVersion is set, it replaces the stored value for both scopes.
        /// A missing stored version becomes "0", which compares below every threshold used here.
        /// </summary>
        private static string GetLastRunVersion(bool @global)
        {
            string version = AppConfig.FakeLastRunVersion;
            if (version == null)
            {
                version = (@global
                    ? IoC.Get<AppSettingsManager>().Load().AppVersion
                    : IoC.Get<IUserManager>().GetLocalSettings().AppVersion) ?? "0";
            }
            return version;
        }

        private static string GetCurrentVersion()
        {
            return AppConfig.FakeCurrentVersion ?? IoC.Get<PlatformMethods>().GetApplicationVersionWithBuild();
        }

        /// <summary>
        /// Updates the global device sets first and then those of every user listed by UserDao. One
        /// try surrounds the whole loop, so an exception for one user skips all users after it.
        /// </summary>
        private static void TryUpdateForRunningSupport()
        {
            try
            {
                IoC.Get<GlobalDeviceSetsDao>().TryUpdateTo_1_1_0();
                foreach (UserData user in IoC.Get<UserDao>().GetAll())
                {
                    UserDeviceSetsDao userDeviceSetsDao = new UserDeviceSetsDao(user.Id);
                    userDeviceSetsDao.TryUpdateTo_1_1_0();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TryUpdateForRunningSupport fails: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the route cache. If the user's selected route is neither the default route nor 0,
        /// its details are fetched again in the background. The first callback resets the selection
        /// to the default route unconditionally. The second resets it only when the refresh result
        /// is false, so a route that fails to refresh or is running-only does not stay selected.
        /// </summary>
        private static void TryCleanRoutesCache()
        {
            try
            {
                RouteManager routeManager = IoC.Get<RouteManager>();
                routeManager.ClearRouteCache();
                IUserManager userManager = IoC.Get<IUserManager>();
                int selectedRouteId = userManager.GetRemoteSettings().GetSelectedRouteId();
                if (selectedRouteId != DefaultRoute.GetDefaultRouteId() && selectedRouteId != 0)
                {
                    TryRefreshRouteDetailAsync(routeManager, selectedRouteId).AsyncCall(delegate
                    {
                        userManager.Save(delegate(UserSettingsDataRemote remote)
                        {
                            remote.SelectedRouteId = DefaultRoute.GetDefaultRouteId();
                        });
                    }, delegate (bool refreshSuccess)
                    {
                        // The SaveIf delegate returns false when the refresh succeeded, and true
                        // after writing the default route id.
                        userManager.SaveIf(delegate (UserSettingsDataRemote remote)
                        {
                            if (refreshSuccess)
                            {
                                return false;
                            }

                            remote.SelectedRouteId = DefaultRoute.GetDefaultRouteId();
                            return true;

                        });
                    },
                    "TryCleanRoutesCache"
                    );
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TryCleanRoutesCache fails: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a fresh detail with RouteInfo arrives and the route is not
        /// running-only. Running true with cycling false gives false, running true with cycling
        /// true gives true, and both false gives true. Exceptions are logged as warnings and give
        /// false.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> TryRefreshRouteDetailAsync(RouteManager routeManager, int routeId)
        {
            try
            {
                RouteDetailData routeDetail = await routeManager.GetFreshRouteDetailAsync(routeId);
                return !(routeDetail?.RouteInfo == null || routeDetail.RouteInfo.SuitableForRunning && !routeDetail.RouteInfo.SuitableForCycling);
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Refreh cache for route {routeId} detail has not been successful.");
                return false;
            }
        }

        /// <summary>
        /// Applies the 0.12.3 migration both to the jersey file cache under LargeDataDir and to
        /// ARManager. It uses the same directory and cache lifetimes as TryClearJerseysCache.
        /// </summary>
        private static void TryClearArCache()
        {
            try
            {
                string arDir = Path.Combine(AppConfig.LargeDataDir, "jersey");
                FileUrlCache jerseysCache = new FileUrlCache(arDir, TimeSpan.FromDays(3.0), TimeSpan.FromDays(180.0));
                jerseysCache.TryUpdateTo_0_12_3();
                IoC.Get<ARManager>().TryUpdateTo_0_12_3();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TryClearArCache fails: " + ex.Message);
            }
        }

        private static void TrySetEnglishLang()
        {
            try
            {
                IoC.Get<AppSettingsManager>().Save(delegate(AppSettingsData data)
                {
                    data.Lang = "en";
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TrySetEnglishLang fails: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets invalid values to 1: UIScale is checked against
        /// UserSettingsDataLocal.UiScaleValues and RealityLevel against
        /// UserSettingsDataRemote.RealityLevels. Each group is saved only if its value changed, and
        /// only that one field is copied in the save delegate. The settings are read before the
        /// try, so a failure while reading them reaches the caller's catch.
        /// </summary>
        private static void TrySanitizeUserSettingsData()
        {
            IUserManager userManager = IoC.Get<IUserManager>();
            int userId = userManager.GetUser().Id;
            UserSettingsDataLocal newUserSettingsLocal = userManager.GetLocalSettings();
            UserSettingsDataRemote newUserSettingsRemote = userManager.GetRemoteSettings();
            try
            {
                bool updateUserData = false;
                bool updateUserLocalData = false;

                // Contains uses exact float equality, so a value that differs only slightly from
                // an allowed one is still replaced.
                if (!UserSettingsDataLocal.UiScaleValues.Contains(newUserSettingsLocal.UIScale))
                {
                    newUserSettingsLocal.UIScale = 1f;
                    updateUserLocalData = true;
                    Log.Warn($"Invalid {nameof(newUserSettingsLocal.UIScale)} value in UserSettingData, using default");
                }
                if (!UserSettingsDataRemote.RealityLevels.Contains(newUserSettingsRemote.RealityLevel))
                {
                    newUserSettingsRemote.RealityLevel = 1f;
                    updateUserData = true;
                    Log.Warn($"Invalid {nameof(newUserSettingsRemote.RealityLevel)} value in UserSettingData, using default");
                }

                if (updateUserLocalData)
                {
                    userManager.Save(delegate (UserSettingsDataLocal s)
                    {
                        s.UIScale = newUserSettingsLocal.UIScale;
                    });
                }

                if (updateUserData)
                {
                    userManager.Save(delegate (UserSettingsDataRemote s)
                    {
                        s.RealityLevel = newUserSettingsRemote.RealityLevel;
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TrySanitizeUserSettingsData fails: " + ex.Message);
            }
        }

        /// <summary>
        /// Recursively deletes the cached translation resource folder under DataDir. A missing
        /// folder means nothing to do, and errors are only logged as warnings.
        /// </summary>
        private static void TryCleanI18nResourcesCache()
        {
            try
            {
                string directory = Path.Combine(AppConfig.DataDir, I18nResourceReader.BuildRelativeLangPath());
                if (!Directory.Exists(directory))
                {
                    return;
                }
                Directory.Delete(directory, recursive: true);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error when try to clean I18n localazy cached resources");
            }
        }

        /// <summary>
        /// Empties the jersey cache through FileUrlCache and then deletes its directory.
        /// TryClearJerseysCache catches its own errors, so the delete is still attempted if
        /// clearing fails.
        /// </summary>
        private static void TryRemoveJerseysCache()
        {
            try
            {
                string arDir = Path.Combine(AppConfig.LargeDataDir, "jersey");
                TryClearJerseysCache();
                FileUtils.DeleteDirectory(arDir, recursive: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "TryRemoveJerseysCache fails: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears only when the jersey directory exists, so no FileUrlCache is created for a
        /// missing path.
        /// </summary>
        private static void TryClearJerseysCache()
        {
            try
            {
                string arDir = Path.Combine(AppConfig.LargeDataDir, "jersey");
                if (Directory.Exists(arDir))
                {
                    FileUrlCache jerseysCache = new FileUrlCache(arDir, TimeSpan.FromDays(3.0), TimeSpan.FromDays(180.0));
                    jerseysCache.ClearAll();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "TryClearJerseysCache fails: " + e.Message);
            }
        }

        /// <summary>
        /// Removes the stored VersionUpdateInfo record through VersionUpdateInfoDao.RemoveAll.
        /// </summary>
        private static void TryCleanVersionInfoCache()
        {
            try
            {
                IoC.Get<VersionUpdateInfoDao>().RemoveAll();
            }
            catch (Exception e)
            {
                Log.Error(e, "TryCleanVersionInfoCache fails: " + e.Message);
            }
        }

        private static void TryCleanCustomerCareCache()
        {
            try
            {
                IoC.Get<MiscDao>().RemoveAll();
            }
            catch (Exception e)
            {
                Log.Error(e, "TryCleanCustomerCareCache fails: " + e.Message);
            }
        }

        /// <summary>
        /// A JerseyId between 2 and 10 inclusive is replaced with 200; for example 10 becomes 200,
        /// while 1 and 11 stay as they are.
        /// </summary>
        private static void TryUpdateUserTo_2_1_0()
        {
            try
            {
                IUserManager userManager = IoC.Get<IUserManager>();
                UserData userData = userManager.GetUser();
                if (userData.JerseyId >= 2 && userData.JerseyId <= 10)
                {
                    userManager.Save(delegate(UserData u)
                    {
                        u.JerseyId = 200;
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "TryUpdateUserTo_2_1_0 fails: " + e.Message);
            }
        }

        /// <summary>
        /// Reorganizes career storage for the current user only, through a CareerDao built with
        /// that user's id.
        /// </summary>
        private static void TryReorganizeCareerStorage()
        {
            try
            {
                CareerDao careerDao = new CareerDao(IoC.Get<IUserManager>().GetUser().Id);
                careerDao.TryReorganize();
            }
            catch (Exception e)
            {
                Log.Error(e, "TryReorganizeCareerStorage fails: " + e.Message);
            }
        }
    }
}
