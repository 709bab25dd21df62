/*
 * Reads the analytics settings once, at construction, from the platform methods, the running Unity
 * platform and AppConfig, and exposes them as read-only values.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    [UsedImplicitly]
    public class BasicAnalyticConfig : IAnalyticConfig
    {
        public BasicAnalyticConfig(PlatformMethods platformMethods)
        {
            ClientId = platformMethods.DeviceId();
            AppNameType = AnalyticsExtension.ToAppAnalyticValue(UnityEngine.Application.platform);
            AppVersion = AppConfig.Version;
            // new Uri throws if GaUrl is null or not an absolute URI, so a bad setting fails when
            // this config is constructed.
            AnalyticServiceUrl = new Uri(AppConfig.GaUrl);
            ForceNiceJson = AppConfig.StorageNiceJson;
        }

        public Uri AnalyticServiceUrl { get; }
        public string ClientId { get; }
        public string AppNameType { get; }
        public string AppVersion { get; }
        public bool ForceNiceJson { get; }
    }
}
