/*
 * Picks which video player implementation to use and attaches it as a component to a given
 * GameObject. ResolvePlayerPreference returns the platform's compatibility choice unless one of
 * two feature flags is set, in which case the None and HighQuality preferences select
 * SydenorVideoPlayer. CreatePlayer adds the matching component; the SydenorVideoPlayer also gets
 * an HLS or non-HLS frame provider, chosen by the VideoPlayerWithHLS flag, and the preferred
 * quality. On Android, the compatibility choice is AvProVideoPlayer only for devices whose OS
 * string, model and parsed OS version pass ResolveAndroidPlayerType; otherwise it is
 * UnityVideoPlayer.
 */
using System;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using UnityEngine;

namespace Sydenor.UI.Video
{
    [UsedImplicitly]
    public class VideoPlayerFactory : IVideoPlayerFactory
    {
        /// <summary>
        /// Matches a whitespace character followed by one to three dot-separated numbers, such as "
        /// 12.1.0" in "Android OS 12.1.0".
        /// </summary>
        public const string OsVersionRegexPattern = @"\s(\d+\.)?(\d+\.)?(\d+)";

        private const string OsVersionName = "android";
        private const string AvProSupportedModel = "samsung";
        private const string AvProMinimalSupportedOsVersion = "11";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IFeatureManager featureManager;
        private readonly IBuildConfig buildConfig;

        public VideoPlayerFactory(IBuildConfig buildConfig, IFeatureManager featureManager)
        {
            // Both dependencies are required; a null argument throws at construction.
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));
            this.featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
        }


        public VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref)
        {
            // Either flag turns on the SydenorVideoPlayer path; with neither set, the preference
            // is ignored.
            var isFeaEnabled = featureManager.HasFlag(FeatureFlag.SydenorVideoPlayerV2)
                               || featureManager.HasFlag(FeatureFlag.VideoPlayerWithHLS);

            if (!isFeaEnabled)
                return GetCompatibilityPrefPlayerTypeForPlatform();

            // None and HighQuality select SydenorVideoPlayer; Compatibility and any other value
            // fall back to the platform choice.
            return playerPref switch
            {
                VideoPlayerPreference.None => VideoPlayerType.SydenorVideoPlayer,
                VideoPlayerPreference.HighQuality => VideoPlayerType.SydenorVideoPlayer,
                VideoPlayerPreference.Compatibility => GetCompatibilityPrefPlayerTypeForPlatform(),
                _ => GetCompatibilityPrefPlayerTypeForPlatform()
            };
        }

        public IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject, int preferedQuality)
        {
            // A null GameObject throws before any player type is resolved.
            if (gameObject == null)
                throw new ArgumentNullException(nameof(gameObject));

            var videoPlayerType = ResolvePlayerPreference(playerPref);

            return videoPlayerType switch
            {
                VideoPlayerType.UnityVideoPlayer => CreateCompatibilityVideoPlayer<UnityVideoPlayer>(gameObject),
                VideoPlayerType.AvProVideoPlayer => CreateCompatibilityVideoPlayer<AVProVideoPlayer>(gameObject),
                VideoPlayerType.SydenorVideoPlayer => CreateSydenorVideoPlayer(gameObject,
                    featureManager.HasFlag(FeatureFlag.VideoPlayerWithHLS), preferedQuality),
                _ => throw new ArgumentOutOfRangeException()
            };
        }


        /// <summary>
        /// Every check must pass for AvProVideoPlayer; the first failing check returns
        /// UnityVideoPlayer.
        /// </summary>
        public static VideoPlayerType ResolveAndroidPlayerType(string osVersion, string model)
        {
            // The OS string and model are compared in lower case, so the substring checks ignore
            // case.
            if (!osVersion.ToLower().Contains(OsVersionName))
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            if (!model.ToLower().Contains(AvProSupportedModel))
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            var osVersionKey = RegexUtils.FirstMatch(osVersion, OsVersionRegexPattern);

            // An OS string with no version number matching the pattern falls back to
            // UnityVideoPlayer.
            if (string.IsNullOrEmpty(osVersionKey))
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            // Versions that compare below 11 fall back; for example "10.0" gives UnityVideoPlayer
            // while "11" or "12.1" continue to AvProVideoPlayer.
            if (VersionComparer.Compare(osVersionKey, AvProMinimalSupportedOsVersion, true) < 0)
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            return VideoPlayerType.AvProVideoPlayer;
        }

        private static IVideoPlayer CreateSydenorVideoPlayer(
            GameObject gameObject,
            bool hls,
            int preferedQuality)
        {
            return hls
                ? CreateSydenorVideoPlayer<FFmpegFrameProviderHLS>(gameObject, preferedQuality)
                : CreateSydenorVideoPlayer<FFmpegFrameProvider>(gameObject, preferedQuality);
        }

        private static IVideoPlayer CreateSydenorVideoPlayer<TFrameProvider>(GameObject gameObject, int preferedQuality)
            where TFrameProvider : Component, IFrameProvider
        {
            Log.Info($"Using SydenorVideoPlayer with frameProvider:{typeof(TFrameProvider).Name}");
            // Fully qualified because the class name SydenorVideoPlayer clashes with its own
            // namespace.
            var videoPlayer = gameObject.AddComponent<global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer>();
            // The player and its frame provider are both added to the same GameObject, and the
            // player is wired to that provider.
            var frameProvider = gameObject.AddComponent<TFrameProvider>();
            frameProvider.Debug = AppConfig.DebugVideoPlayer;
            videoPlayer.FrameProvider = frameProvider;
            videoPlayer.PreferedVideoQuality = preferedQuality;

            // The HLS provider keeps its own preferred quality, so it receives the same value as
            // the player.
            if (frameProvider is FFmpegFrameProviderHLS hls)
            {
                hls.PreferedVideoQuality = preferedQuality;
            }

            return videoPlayer;
        }


        private IVideoPlayer CreateCompatibilityVideoPlayer<TVideoPlayer>(GameObject gameObject)
            where TVideoPlayer : Component, IVideoPlayer
        {
            Log.Info($"Using {typeof(TVideoPlayer).Name}");
            // The type constraint makes TVideoPlayer an IVideoPlayer component, so the component
            // added by type can be cast.
            return (IVideoPlayer)gameObject.AddComponent(typeof(TVideoPlayer));
        }


        /// <summary>
        /// For Android builds with IsLorvavoApp set, AVPro is used without checking the device;
        /// other Android builds go through the model and OS version check.
        /// </summary>
        private VideoPlayerType GetCompatibilityPrefPlayerTypeForPlatform()
        {
            switch (buildConfig.Platform)
            {
                case RuntimePlatform.Android:
                {
                    return buildConfig.IsLorvavoApp
                        ? VideoPlayerType.AvProVideoPlayer
                        : ResolveAndroidPlayerType(PlatformMethods.OperatingSystem(), PlatformMethods.DeviceModel());
                }
                // The Apple player and editor platforms use AvProVideoPlayer; Windows and any
                // other platform use UnityVideoPlayer.
                case RuntimePlatform.tvOS:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.IPhonePlayer:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.OSXEditor:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.OSXPlayer:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.WindowsPlayer:
                    return VideoPlayerType.UnityVideoPlayer;
                case RuntimePlatform.WindowsEditor:
                    return VideoPlayerType.UnityVideoPlayer;
                default:
                    return VideoPlayerType.UnityVideoPlayer;
            }
        }
    }
}
