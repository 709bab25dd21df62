/*
 * Abstract base for per-platform helpers: device id, platform name, version string, window focus
 * and Bluetooth permission checks. Subclasses must supply GetDeviceId and override only the
 * virtual members they need. The defaults here skip location checks, treat Bluetooth as permitted
 * and do nothing on window focus. The build config comes from the constructor or, when null, from
 * the IoC container.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using UnityEngine;
using Environment = System.Environment;

#pragma warning disable 649

namespace Sydenor.Backend.Platform
{
    [UsedImplicitly]
    public abstract class PlatformMethods
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly Lazy<string> deviceIdLazy;

        protected readonly IBuildConfig buildConfig;

        public PlatformMethods(IBuildConfig buildconfig)
        {
            buildConfig = buildconfig ?? IoC.Get<IBuildConfig>();
            // Lazy keeps the abstract GetDeviceId call out of this constructor, which runs before
            // the subclass constructor body, and computes the id once, on the first DeviceId call.
            deviceIdLazy = new Lazy<string>(GetDeviceId);
        }

        public void Init()
        {
            // Logging the id also forces the lazy value, so after Init the id is already computed.
            Log.Info("Device id: " + DeviceId());
        }

        public string MachineName()
        {
            return Environment.MachineName;
        }

        public static string OperatingSystem()
        {
            return SystemInfo.operatingSystem;
        }

        public static string DeviceModel()
        {
            return SystemInfo.deviceModel;
        }

        public virtual string DeviceId()
        {
            return deviceIdLazy.Value;
        }

        protected abstract string GetDeviceId();

        public virtual void BringAppWindowToFront()
        {
        }

        /// <summary>
        /// Maps Unity's runtime platform to a fixed upper-case name, with editor and player sharing
        /// a name; any platform not listed, such as Linux, throws.
        /// </summary>
        public static string GetPlatform()
        {
            var platform = Application.platform;
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "WINDOWS";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.Android:
                    return "ANDROID";
                case RuntimePlatform.IPhonePlayer:
                    return "IOS";
                case RuntimePlatform.tvOS:
                    return "TVOS";
                default:
                    throw new InvalidOperationException("Unknown platform: " + platform);
            }
        }

        /// <summary>
        /// Example: Version 1.2 and build number 345 give 1.2.345.
        /// </summary>
        public virtual string GetApplicationVersionWithBuild()
        {
            return AppConfig.Version + "." + buildConfig.BuildNumber;
        }

        public virtual bool ShouldCheckLocationPermission()
        {
            return false;
        }

        public virtual void AskBluetoothPermission()
        {
        }

        public virtual bool CheckBluetoothPermission()
        {
            return true;
        }
    }
}
