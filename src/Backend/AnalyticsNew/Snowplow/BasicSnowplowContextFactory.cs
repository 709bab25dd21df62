/*
 * Builds the Snowplow context entities attached to each event. The constructor builds three base
 * contexts once, for platform, application and device, from the build config, the analytic config
 * and Unity's SystemInfo, so later changes to those values are not reflected. Custom contexts are
 * converted from AnalyticContext when registered and stored under that context as key.
 * GetCustomContext picks the custom contexts that apply to an event and appends the base contexts.
 */
namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;
    using NLog;
    using Sydenor.Backend.AnalyticsNew.Model;
    using PeldaRia.Configurations;
    using PeldaRia.Logging;
    using SnowplowTracker.Payloads.Contexts;
    using UnityEngine;
    using IContext = SnowplowTracker.Payloads.Contexts.IContext;

    [UsedImplicitly]
    public class BasicSnowplowContextFactory : ISnowplowContextFactory
    {
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        private const string ApplicationContextSchemaId = "iglu:com.sydenor/application-context/jsonschema/1-0-2";
        private const string DeviceContextSchemaId = "iglu:com.sydenor/device_context/jsonschema/1-0-0";
        private const string CustomContextSchemaId = "iglu:com.sydenor/{0}/jsonschema/{1}";

        private const string ApplicationNameSydenor = "ROUVYAPP";
        private const string ApplicationNameTg = "LORVAVO";

        private readonly IBuildConfig buildConfig;

        private readonly IAnalyticConfig analyticConfig;

        /// <summary>
        /// A concurrent dictionary, so GetCustomContext can enumerate it while another thread
        /// registers or removes a context without throwing.
        /// </summary>
        private readonly IDictionary<AnalyticContext, IContext> customContexts;

        private readonly IContext[] baseContexts;

        public BasicSnowplowContextFactory(IBuildConfig buildConfig, IAnalyticConfig analyticConfig)
        {
            this.analyticConfig = analyticConfig;
            this.buildConfig = buildConfig;
            customContexts = new ConcurrentDictionary<AnalyticContext, IContext>();
            baseContexts = new IContext[]
            {
                CreatePlatformContext(),
                CreateApplicationContext(),
                CreateDeviceContext()
            };
        }

        /// <summary>
        /// A custom context with an empty ApplyForEvents applies to every event; otherwise it
        /// applies only to the events it names. Matching custom contexts come first and the three
        /// base contexts are always appended, so the list is never empty.
        /// </summary>
        public List<IContext> GetCustomContext(string eventName)
        {
            var list = customContexts
                .Where(g => g.Key.ApplyForEvents.Count == 0 || g.Key.ApplyForEvents.Contains(eventName))
                .Select(i => i.Value).ToList();

            list.AddRange(baseContexts);

            return list;
        }

        public void RegisterContext(AnalyticContext context)
        {
            // Conversion happens once, here, and the stored Snowplow context is what later events
            // receive. Registering a context equal to an existing key replaces the earlier entry.
            var snowplowContext = ConvertContext(context);
            customContexts[context] = snowplowContext;

            if (AnalyticsLog.IsDebugEnabled)
            {
                AnalyticsLog.Debug("New custom snowplow context: {Name} was registred: {Value}", context.Name, snowplowContext.GetJson());
            }
        }

        public void UnregisterContext(string contextName)
        {
            // The probe key carries only the name, so removal succeeds only where AnalyticContext
            // equality matches on that name. The boolean result is logged.
            var result = customContexts.Remove(new AnalyticContext { Name = contextName });
            AnalyticsLog.Debug("Context: {Name} was removed [{Result}]", contextName, result);
        }

        /// <summary>
        /// Schema is built from the name and version, e.g. "trial" and "1-0-0" give
        /// iglu:com.sydenor/trial/jsonschema/1-0-0. A null paramsValue gives a context with no
        /// data.
        /// </summary>
        public static IContext CreateAdhocContext(string name, Dictionary<string, object> paramsValue, string version = "1-0-0")
        {
            var context = new GenericContext()
                .SetSchema(string.Format(CustomContextSchemaId, name, version));

            if (paramsValue != null)
            {
                context.AddDict(paramsValue);
            }

            return context.Build();
        }

        private static IContext ConvertContext(AnalyticContext context)
        {
            return CreateAdhocContext(context.Name, context.Parameters, context.Version);
        }

        private IContext CreatePlatformContext()
        {
            // Lorvavo builds are reported as mobile and use the Android advertising-id field; other
            // platforms get a desktop context.
            if (buildConfig.IsAndroid || buildConfig.IsIOs || buildConfig.IsLorvavoApp)
            {
                var platformContext = new MobileContext()
                    .SetOsType(GetMobileOsType())
                    .SetOsVersion(SystemInfo.operatingSystem)
                    .SetDeviceModel(SystemInfo.deviceModel)
                    .SetDeviceManufacturer(SystemInfo.deviceName);

                // The iOS branch sets the Apple vendor id instead. Both ids take Unity's
                // deviceUniqueIdentifier.
                if (buildConfig.IsAndroid || buildConfig.IsLorvavoApp)
                {
                    platformContext.SetAndroidIdfa(SystemInfo.deviceUniqueIdentifier);
                }
                else
                {
                    platformContext.SetAppleIdfv(SystemInfo.deviceUniqueIdentifier);
                }

                return platformContext.Build();
            }

            // Every build not handled above, including tvOS, gets a desktop context, and
            // GetDesktopOsType names tvOS explicitly.
            return new DesktopContext()
                .SetDeviceManufacturer(SystemInfo.deviceName)
                .SetOsType(GetDesktopOsType())
                .SetOsVersion(SystemInfo.operatingSystem)
                .SetDeviceModel(SystemInfo.deviceModel)
                .SetDeviceProcessorCount(SystemInfo.processorCount)
                .SetOsIs64Bit(true)
                .Build();
        }

        /// <summary>
        /// Checked in the same order as the condition in CreatePlatformContext. That caller only
        /// runs this when one of the flags is set, so the OS family fallback is not reached from
        /// there.
        /// </summary>
        private string GetMobileOsType()
        {
            if (buildConfig.IsAndroid)
            {
                return "Android";
            }

            if (buildConfig.IsIOs)
            {
                return "iOS";
            }

            if (buildConfig.IsLorvavoApp)
            {
                return "Lorvavo";
            }

            return SystemInfo.operatingSystemFamily.ToString();
        }

        private string GetDesktopOsType()
        {
            if (buildConfig.IsTvOs)
            {
                return "tvOS";
            }

            return SystemInfo.operatingSystemFamily.ToString();
        }

        #region baseContexts

        private static IContext CreateDeviceContext()
        {
            // Static and independent of config, so its values depend only on the device.
            // deviceUniqueIdentifier also appears in the mobile platform context.
            return new GenericContext()
                .SetSchema(DeviceContextSchemaId)
                .Add("device_unique_identifier", SystemInfo.deviceUniqueIdentifier)
                .Add("device_graphics_name", SystemInfo.graphicsDeviceName)
                .Add("device_processor_type", SystemInfo.processorType)
                .Build();
        }

        private IContext CreateApplicationContext()
        {
            // app_name picks one of two fixed names by IsLorvavoApp. AppVersion and ClientId are
            // read once, when the factory is constructed.
            return new GenericContext()
                .SetSchema(ApplicationContextSchemaId)
                .Add("app_name", buildConfig.IsLorvavoApp ? ApplicationNameTg : ApplicationNameSydenor)
                .Add("app_version", analyticConfig.AppVersion)
                .Add("client_id", analyticConfig.ClientId)
                .Build();
        }

        #endregion
    }
}
