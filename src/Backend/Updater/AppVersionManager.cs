/*
 * Tracks whether a newer build of the app exists for the running platform, and drives the download
 * and launch of its installer. The constructor restores the last saved VersionUpdateInfo from the
 * DAO and derives the required and available flags from it. CheckForUpdateAsync fetches the CDN
 * version list and picks the entry for the build platform. It then validates that entry, saves a
 * fresh VersionUpdateInfo and recomputes the flags, and CheckVersions publishes a message when a
 * newer version exists. UpdateApp then steps through InstallerDownloadStatus: it downloads the
 * installer to the data directory, and on a later call starts it and quits. GetUpdateFeatureList
 * separately fetches per-release feature texts, localized with a fallback to the default language.
 */
namespace Sydenor.Backend.Updater
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using global::PeldaRia.Configurations;
    using global::PeldaRia.Logging;
    using JetBrains.Annotations;
    using NLog;
    using Backend.Api;
    using Backend.Http;
    using Backend.Http.RequestManager;
    using Backend.Settings;
    using Backend.Updater.Api;
    using Backend.Utils.DateTimeHelper;
    using Backend.Utils.Threading;
    using global::PeldaRia.Utils;
    using Sydenor.Utils;
    using ApplicationUtils = Sydenor.Utils.ApplicationUtils;
    using UnityEngine;

    /// <summary>
    /// This manager class reads update information from the API.
    /// Performs download job to acquire the latest version of the Sydenor application for a given platform.
    /// </summary>
    [UsedImplicitly]
    public class AppVersionManager : EventAggregatorSubscriber
    {
        /// <summary>
        /// Fallback returned by ExtractReleaseNotesByLang when no notes match, so every such result
        /// is this same shared list instance.
        /// </summary>
        public static readonly List<string> EmptyReleaseNotes = new List<string> { "No release notes available" };

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Age limit used by IsUpdateInfoFreshForStartup. For example, info stamped 10 days ago is
        /// fresh with the 30-day limit but stale with TimeSpan.Zero, which applies when
        /// AppConfig.AlwaysRefreshFromApi is set.
        /// </summary>
        private static readonly TimeSpan VersionCheckValidity = AppConfig.AlwaysRefreshFromApi ? TimeSpan.Zero : TimeSpan.FromDays(30);

        private readonly VersionUpdateInfoDao versionUpdateInfoDao;

        /// <summary>
        /// Stays null when AppConfig.UpdaterInstallerFileName is null or empty.
        /// </summary>
        private readonly string installerFileLocalPath;

        private readonly HttpRequestManager requestManager;

        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        private readonly IBuildConfig buildConfig;

        private const string DefaultOsxInstallationUrl = "https://cdn.updates.example/update/SydenorInstaller.dmg";

        private const string DefaultWinInstallationUrl = "https://cdn.updates.example/update/update_sydenor_ar.exe";

        /// <summary>
        /// Non-null only while DownloadInstaller is awaiting a download. The size properties read
        /// it for progress and report 0 otherwise.
        /// </summary>
        private DownloaderToFile installerDownloader;

        /// <summary>
        /// Backs CheckInProgress, which CheckForUpdateAsync uses to turn away overlapping checks.
        /// </summary>
        private AtomicBool checkInProgressAtomic;

        /// <summary>
        /// Last update info loaded from storage or fetched from the API
        /// </summary>
        public VersionUpdateInfo UpdateInfo { get; private set; }

        /// <summary>
        /// Builds with buildConfig.IsLorvavoApp set skip update checks entirely, because
        /// CheckForUpdateAsync returns before fetching anything.
        /// </summary>
        public bool UpdateSupported => !buildConfig.IsLorvavoApp;

        public bool IsUpdateInfoDownloaded => UpdateInfo != null;

        public bool IsNewVersionAvailable { get; private set; }

        public bool IsRequiredUpdate { get; private set; }

        /// <summary>
        /// Both size properties read 0 before a download starts and again after it finishes,
        /// because installerDownloader is cleared then.
        /// </summary>
        public long InstallerFullFileSize => installerDownloader?.ContentLength ?? 0;

        public long InstallerDownloadedSize => installerDownloader?.DownloadedBytes ?? 0;

        public InstallerFileDownloadStatus InstallerDownloadStatus { get; private set; }

        public bool CheckInProgress
        {
            get => checkInProgressAtomic.Value;
            private set => checkInProgressAtomic.Value = value;
        }

        /// <summary>
        /// Each null argument is resolved from the Caliburn.Micro IoC container, so the fields are
        /// always assigned after these lines.
        /// </summary>
        public AppVersionManager([CanBeNull] HttpRequestManager requestManager, [CanBeNull] ICurrentDateTimeProvider currentDateTimeProvider,
            [CanBeNull] VersionUpdateInfoDao versionUpdateInfoDao, [CanBeNull] IBuildConfig buildConfig = null) : base(null, true)
        {
            this.requestManager = requestManager ?? Caliburn.Micro.IoC.Get<HttpRequestManager>();
            this.currentDateTimeProvider = currentDateTimeProvider ?? Caliburn.Micro.IoC.Get<ICurrentDateTimeProvider>();
            this.versionUpdateInfoDao = versionUpdateInfoDao ?? Caliburn.Micro.IoC.Get<VersionUpdateInfoDao>();
            this.buildConfig = buildConfig ?? Caliburn.Micro.IoC.Get<IBuildConfig>();

            if (!AppConfig.UpdaterInstallerFileName.IsNullOrEmpty())
            {
                installerFileLocalPath = Path.Combine(AppConfig.DataDir, AppConfig.UpdaterInstallerFileName);
            }

            // Restores the previously saved info, so the flags and IsUpdateInfoFreshForStartup
            // work before any network check runs.
            UpdateInfo = this.versionUpdateInfoDao?.Load();

            if (UpdateInfo != null)
            {
                (var isRequiredNewUpdateFlag, var isNormalNewUpdateFlag) = CheckVersions(UpdateInfo, AppConfig.Version);
                // CheckVersions also publishes UpdateRequiredMessage or UpdateAvailableMessage
                // through messenger when it finds a newer version.
                IsRequiredUpdate = isRequiredNewUpdateFlag;
                IsNewVersionAvailable = isNormalNewUpdateFlag;
            }
        }

        /// <summary>
        /// Provide the list of features per each release
        /// </summary>
        /// <returns>feature list with title, description, image url, deeplink</returns>
        public async Task<List<FeatureInfo>> GetUpdateFeatureList()
        {
            var features = new List<FeatureInfo>();
            // Requests features for the major.minor part of the running version, for example
            // "2.7.3" becomes "2.7", so AppConfig.Version is expected to contain at least one dot.
            var featureListApiOperation = new FeatureListApiGatewayOperation(AppConfig.Version.Split('.')[0] + "." + AppConfig.Version.Split('.')[1]);

            CdnFeatureListResult featureListResult;
            try
            {
                featureListResult = await featureListApiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
            }
            catch (ApiWrongResponseException)
            {
                // Only ApiWrongResponseException is turned into an empty list; any other exception
                // propagates to the caller.
                return features;
            }

            if (featureListResult.Features.IsNullOrEmpty())
            {
                return features;
            }

            // Name and description are localized through ExtractFeatureNameAndDescription, while
            // the image and deeplink URLs are passed through unchanged.
            foreach (var featureInfo in featureListResult.Features)
            {
                (var featureName, var featureDescription) = ExtractFeatureNameAndDescription(featureInfo, I18n.Instance.Lang, I18n.Instance.DefaultLang);
                features.Add(new FeatureInfo(featureName, featureDescription, featureInfo.ImageUrl, featureInfo.DeeplinkUrl));
            }
            return features;
        }

        /// <summary>
        /// Forces asynchronous check for update
        /// </summary>
        public void ForceCheckForUpdate()
        {
            // The returned bool is not observed here; the check runs without a cancellation token.
            CheckForUpdateAsync(CancellationToken.None).AsyncCall();
        }

        /// <summary>
        /// Read latest version number from a remote url. This value also consists of the
        /// latest version number and a mandantory version.
        /// </summary>
        /// <returns>True if update informations has been refreshed</returns>
        public async Task<bool> CheckForUpdateAsync(CancellationToken token)
        {
            if (!UpdateSupported)
            {
                // Unsupported builds report true with nothing fetched, so callers see them as
                // refreshed.
                return true;
            }

            // Returns false at once, without waiting, when another check is running or an
            // installer download is in progress.
            if (CheckInProgress ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
            {
                return false;
            }

            try
            {
                CheckInProgress = true;
                Log.Info($"Checking of possible update.");
                // CheckForUpdateInternal returns false when the fetch fails or the data is
                // invalid. UpdateInfo and the flags then keep their earlier values.
                var success = await CheckForUpdateInternal();
                if (!success)
                {
                    CheckInProgress = false;
                    return false;
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"The check of new update has failed.");
                CheckInProgress = false;
                return false;
            }
            finally
            {
                // The finally block resets the flag on every exit path, including thrown
                // exceptions.
                CheckInProgress = false;
            }

            return true;
        }

        /// <summary>
        /// Check if update info are fresh after fetching them from API
        /// </summary>
        /// <returns>
        /// false if there is no data available, or they are too old
        /// true if data are fresh
        /// </returns>
        public bool IsUpdateInfoFreshForStartup()
        {
            if (UpdateInfo == null)
            {
                return false;
            }

            // Info is fresh only while its stamp plus VersionCheckValidity lies in the future.
            // With a 30-day limit, info saved 31 days ago makes this false.
            return UpdateInfo.TimeStamp + VersionCheckValidity > currentDateTimeProvider.GetNow();
        }

        /// <summary>
        /// Updates the application.
        /// </summary>
        public void UpdateApp()
        {
            // Both a required and a normal update set IsNewVersionAvailable, so this guard only
            // blocks the case where the app is up to date.
            if (!IsNewVersionAvailable)
            {
                Log.Warn($"Trying to download or install current APP version!");
                return;
            }

            // None or Failed starts a download, and Downloaded launches the installer. A second
            // UpdateApp call is therefore needed after a download completes.
            switch (InstallerDownloadStatus)
            {
                case InstallerFileDownloadStatus.None:
                case InstallerFileDownloadStatus.Failed:
                    DownloadInstaller();
                    break;
                case InstallerFileDownloadStatus.Downloaded:
                    StartInstaller();
                    break;
                case InstallerFileDownloadStatus.DownloadInProgress:
                    Log.Warn($"Trying to update app when download in progress!");
                    break;
            }
        }

        /// <summary>
        /// Starts the downloaded installer file.
        /// </summary>
        private void StartInstaller()
        {
            if (InstallerDownloadStatus != InstallerFileDownloadStatus.Downloaded)
            {
                return;
            }
            // Opens the downloaded file with Process.Start and then quits the application.
            Process.Start(installerFileLocalPath);
            ApplicationUtils.Quit();
        }

        /// <summary>
        /// Downloads the installer file from the update url to the local path.
        /// </summary>
        private async void DownloadInstaller()
        {
            // Prevents a second concurrent download and a re-download of a finished file.
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
            {
                return;
            }

            // Deletes any leftover installer before downloading. This only takes effect for CDN
            // installs, as TryRemoveInstaller checks.
            TryRemoveInstaller();

            InstallerDownloadStatus = InstallerFileDownloadStatus.DownloadInProgress;
            // Up to 5 retries with exponentially growing delays, each request limited to 15
            // seconds.
            installerDownloader = new DownloaderToFile(UpdateInfo.Url, installerFileLocalPath)
            {
                RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                RequestTimeout = TimeSpan.FromSeconds(15)
            };
            var downloadResult = await installerDownloader.DownloadAsync(QueueId.Main);
            installerDownloader = null;

            // NotModified counts as success, meaning the local file is kept. Any other status
            // marks the download Failed, so the next UpdateApp call retries it.
            if (downloadResult.Status == DownloaderResultStatus.Downloaded || downloadResult.Status == DownloaderResultStatus.NotModified)
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Downloaded;
            }
            else
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Failed;
            }
        }

        /// <summary>
        /// Check CDN for the new application version.
        /// </summary>
        /// <returns>True if update check has been correctly provided, false otherwise</returns>
        private async Task<bool> CheckForUpdateInternal()
        {
            // Only macOS and Windows builds count as CDN installs. The flag is stored in
            // UpdateInfo and decides whether TryRemoveInstaller touches the local file.
            var isCdnInstall = buildConfig.IsOsx || buildConfig.IsWin;

            CdnVersionInfoResult allVersions;
            try
            {
                // Any exception from the request is logged and reported as a failed check.
                allVersions = await new AppVersionInfoApiGatewayOperation().SendAsync(requestManager, QueueId.ServiceRequests);
            }
            catch
            {
                Log.Warn("Update information has not been read in app-versions.json.");
                return false;
            }

            // Picks the platform-specific entry, which is null for unmapped platforms;
            // IsAppVersionInfoValid rejects that case.
            CdnVersionInfo newVersionUpdateInfo = ExtractVersionUpdateInfo(buildConfig.Platform, allVersions);
            // validate received version updateInfo
            if (!IsAppVersionInfoValid(AppConfig.Version, newVersionUpdateInfo))
            {
                return false;
            }

            // InstallUrl falls back to DefaultInstallUrl, which is null for platforms other than
            // macOS and Windows.
            UpdateInfo = new VersionUpdateInfo
            {
                LatestVersion = newVersionUpdateInfo.LatestVersion,
                MinimalVersion = newVersionUpdateInfo.MinimalVersion,
                Description = ExtractReleaseNotesByLang(newVersionUpdateInfo.ReleaseNotes, I18n.Instance.Lang, I18n.Instance.DefaultLang),
                Url = newVersionUpdateInfo.InstallUrl ?? DefaultInstallUrl(),
                CdnInstallation = isCdnInstall,
                TimeStamp = currentDateTimeProvider.GetNow()
            };
            // Persisted so that the next start restores it in the constructor and measures
            // freshness from this moment.
            versionUpdateInfoDao.Save(UpdateInfo);

            (var isRequiredNewVersionAvailableFlag, var isNormalNewVersionAvailable) = CheckVersions(UpdateInfo, AppConfig.Version);
            IsRequiredUpdate = isRequiredNewVersionAvailableFlag;
            IsNewVersionAvailable = isNormalNewVersionAvailable;
            if (IsNewVersionAvailable || IsRequiredUpdate)
            {
                return true;
            }

            // When the app is up to date, any leftover installer file is removed and the download
            // status is reset.
            TryRemoveInstaller();
            Log.Info($"App is up to date version: {AppConfig.Version}");
            return true;
        }

        /// <summary>
        /// Acts only when the current UpdateInfo marks a CDN install. It deletes the local
        /// installer and resets InstallerDownloadStatus to None.
        /// </summary>
        private void TryRemoveInstaller()
        {
            if (UpdateInfo != null && UpdateInfo.CdnInstallation)
            {
                FileUtils.DeleteFile(installerFileLocalPath);
                InstallerDownloadStatus = InstallerFileDownloadStatus.None;
            }
        }

        /// <summary>
        /// Check whether parameter version update has check required or latest version.
        /// Return true if found new version.
        /// </summary>
        internal (bool isRequiredUpdateAvailable, bool isNormalUpdateAvailable) CheckVersions(VersionUpdateInfo versionUpdateInfo, string appVersion)
        {
            // The minimal version is checked first, so a required update wins. With minimal 2.0
            // and latest 2.3, app 1.9 gives (true, true), app 2.1 gives (false, true) and app 2.3
            // gives (false, false). No message is published when messenger is null.
            if (IsNewer(versionUpdateInfo.MinimalVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateRequiredMessage(versionUpdateInfo));
                return (true, true); // required update available
            }

            if (IsNewer(versionUpdateInfo.LatestVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateAvailableMessage(versionUpdateInfo));
                return (false, true); // Normal update available
            }

            return (false, false);
        }

        /// <summary>
        /// Fallback installer URLs for desktop builds; every other platform gets null.
        /// </summary>
        internal string DefaultInstallUrl()
        {
            if (buildConfig.IsOsx)
            {
                return DefaultOsxInstallationUrl;
            }

            if (buildConfig.IsWin)
            {
                return DefaultWinInstallationUrl;
            }

            return null;
        }

        /// <summary>
        /// When the text for lang is missing or empty for either field, both fields are re-read for
        /// defaultLang. If that key is absent, TryGetValue leaves the field null. If neither lookup
        /// runs, empty strings are returned.
        /// </summary>
        private (string, string) ExtractFeatureNameAndDescription(CdnFeatureInfo featureInfo, string lang, string defaultLang)
        {
            var featureName = string.Empty;
            var featureDescription = string.Empty;
            if (lang != null)
            {
                featureInfo.Name.TryGetValue(lang, out featureName);
                featureInfo.Description.TryGetValue(lang, out featureDescription);
            }

            if (string.IsNullOrEmpty(featureName) || string.IsNullOrEmpty(featureDescription))
            {
                if (!string.IsNullOrEmpty(defaultLang))
                {
                    featureInfo.Name.TryGetValue(defaultLang, out featureName);
                    featureInfo.Description.TryGetValue(defaultLang, out featureDescription);
                }
            }
            return (featureName, featureDescription);
        }

        /// <summary>
        /// Builds with buildConfig.IsLorvavoApp set always use the TG entry regardless of platform.
        /// Editor platforms map to the same entries as their players, and any other platform yields
        /// null.
        /// </summary>
        internal CdnVersionInfo ExtractVersionUpdateInfo(UnityEngine.RuntimePlatform platform, CdnVersionInfoResult cdnVersions)
        {
            if (buildConfig.IsLorvavoApp)
            {
                return cdnVersions.TG;
            }
            return platform switch
            {
                RuntimePlatform.IPhonePlayer => cdnVersions.IOs,
                RuntimePlatform.Android => cdnVersions.Android,
                RuntimePlatform.tvOS => cdnVersions.TvOs,
                RuntimePlatform.WindowsEditor => cdnVersions.Windows,
                RuntimePlatform.WindowsPlayer => cdnVersions.Windows,
                RuntimePlatform.OSXEditor => cdnVersions.Osx,
                RuntimePlatform.OSXPlayer => cdnVersions.Osx,
                _ => null,
            };
        }

        /// <summary>
        /// Looks up notes for lang first and then for defaultLang. For example, with lang "de"
        /// missing and defaultLang "en" present, the English list is returned. If neither is
        /// present, or the dictionary itself is null or empty, the call logs and returns
        /// EmptyReleaseNotes.
        /// </summary>
        internal static List<string> ExtractReleaseNotesByLang(IReadOnlyDictionary<string, List<string>> allNotes, string lang, string defaultLang)
        {
            if (allNotes.IsNullOrEmpty())
            {
                Log.Error($"Release notes not available in app-versions.json");
                return EmptyReleaseNotes;
            }

            List<string> currentLanguageNote = null;
            if (lang != null)
            {
                allNotes.TryGetValue(lang, out currentLanguageNote);
            }

            if (currentLanguageNote.IsNullOrEmpty() && defaultLang != null)
            {
                allNotes.TryGetValue(defaultLang, out currentLanguageNote);
            }

            if (currentLanguageNote.IsNullOrEmpty())
            {
                Log.Error($"Release notes not available for [{lang}] neither for default language in app-version.json");
                return EmptyReleaseNotes;
            }

            return currentLanguageNote;
        }

        /// <summary>
        /// Return true if the received version info is present and consistent with the current version, else false.
        /// </summary>
        internal bool IsAppVersionInfoValid(string currentAppVersion, CdnVersionInfo appVersionInfo)
        {
            // platformName is only used in the log messages below.
            string platformName = PeldaRia.Utils.EnumUtils<RuntimePlatform>.GetDescriptionFromEnumValue(buildConfig.Platform);
            if (buildConfig.IsLorvavoApp)
            {
                platformName = "TG";
            }
            if (appVersionInfo == null)
            {
                Log.Error($"Update version for platform {platformName} has not been found in app-versions.json.");
                return false;
            }

            if (currentAppVersion == null)
            {
                Log.Error($"Update check not possible, current app version not provided");
                return false;
            }

            // Rejects data whose minimal version exceeds its latest version, such as minimal 3.0
            // with latest 2.5.
            if (IsNewer(appVersionInfo.MinimalVersion, appVersionInfo.LatestVersion))
            {
                Log.Error($"Mismatch of minimal and latest version for platform {platformName} in app-versions.json.");
                return false;
            }

            // Rejects the check when the running version is ahead of the published latest, for
            // example 3.1 against 3.0. Stored info and the flags are then left unchanged.
            if (IsNewer(currentAppVersion, appVersionInfo.LatestVersion))
            {
                Log.Warn($"The current version is higher then latest version for platform {platformName} in app-versions.json.");
                return false;
            }

            return true;
        }

        private static bool IsNewer(string first, string second)
        {
            // Strictly greater only, so equal versions never count as newer.
            return VersionComparer.Compare(first, second, true) > 0;
        }
    }

    /// <summary>
    /// A helper class that describes update feature details
    /// </summary>
    public class FeatureInfo
    {
        /// <summary>
        /// Title of the feature
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Description of the feature
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Url of the feature picture
        /// </summary>
        public string ImageUrl { get; private set; }

        /// <summary>
        /// Deeplink that can be used to open redirect to explain the feature
        /// </summary>
        public string DeeplinkUrl { get; private set; }

        /// <summary>
        /// Constructor of the update feature
        /// </summary>
        /// <param name="name">title of the feature</param>
        /// <param name="descrption">feature description</param>
        /// <param name="imageUrl">url the image of the feature</param>
        /// <param name="deeplinkUrl">deeplink url that can be used to open application scene of the feature</param>
        public FeatureInfo(string name, string descrption, string imageUrl, string deeplinkUrl)
        {
            // Values are stored as given, and the name and description may be null or empty when
            // no localization matched.
            Name = name;
            Description = descrption;
            ImageUrl = imageUrl;
            DeeplinkUrl = deeplinkUrl;
        }
    }

    /// <summary>
    /// The message informs about new aplication version
    /// </summary>
    public class UpdateAvailableMessage
    {
        /// <summary>
        /// Latest available version
        /// </summary>
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateAvailableMessage(VersionUpdateInfo info)
        {
            // Published by CheckVersions when the latest version is newer than the running one but
            // the minimal version is not.
            UpdateInfo = info;
        }
    }
}
