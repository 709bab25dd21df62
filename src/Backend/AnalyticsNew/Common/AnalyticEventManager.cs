/*
 * Creates analytics event and context collectors that come pre-filled and are wired to a publisher
 * or a data registration. Each event starts from an AnalyticEvent whose parameters already hold
 * app_name and app_version from the config, so its builder treats those two keys as its initial
 * set. Contexts start with no parameters. Generic collectors are created by reflection, asked for
 * their event or context name, and then given a basic collector built here through Init. The fixed
 * events (app start, panorama use, A/B test) are built on the same path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Basic;
using Sydenor.Backend.AnalyticsNew.Model;
using UnityEngine;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class AnalyticEventManager : IAnalyticEventManager
    {
        private readonly IAnalyticEventPublisher analyticEventPublisher;
        private readonly IAnalyticConfig analyticConfig;
        private readonly IAnalyticDataRegistration analyticDataRegistration;

        public AnalyticEventManager(IAnalyticEventPublisher analyticEventPublisher, IAnalyticConfig analyticConfig, IAnalyticDataRegistration analyticDataRegistration)
        {
            this.analyticEventPublisher = analyticEventPublisher;
            this.analyticConfig = analyticConfig;
            this.analyticDataRegistration = analyticDataRegistration;
        }

        /// <summary>
        /// Each call builds a new AnalyticEvent with its own parameter dictionary, so two
        /// collectors never share parameters.
        /// </summary>
        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName)
        {
            return new BasicAnalyticEventDataCollector(Create(eventName), analyticEventPublisher);
        }

        public IAnalyticContextDataCollector CreateContextDataCollector(string contextName)
        {
            return new BasicAnalyticContextDataCollector(CreateContext(contextName), analyticDataRegistration);
        }

        /// <summary>
        /// The context is registered straight away instead of being returned, so the caller cannot
        /// add more parameters to it.
        /// </summary>
        public void RegisterEventFailedContext(string reason)
        {
            CreateContextDataCollector<EventFailedContextCollector>()
                .WithErrorReason(reason)
                .Register();
        }

        /// <summary>
        /// Starts from the same event as the basic overload; the returned collector also receives
        /// the delay and applies it.
        /// </summary>
        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay)
        {
            return new DelayedAnalyticEventDataCollector(Create(eventName), analyticEventPublisher, delay);
        }

        public IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector()
        {
            // Passes itself so the group creates each member through
            // CreateEventDataCollector(string), which gives every member the app_name and
            // app_version defaults.
            return new BasicGroupAnalyticEventsDataCollector(this, analyticEventPublisher);
        }

        public IAnalyticEventDataCollector CreateAppStartEvent()
        {
            // The collector is returned unsent; the caller must still call SendAsync.
            var evt = CreateEventDataCollector("app_started");

            evt.WithVersion("1-0-1")
                .WithParameterValue("device_name", SystemInfo.deviceName)
                .WithParameterValue("device_model", SystemInfo.deviceModel)
                .WithParameterValue("device_unique_identifier", SystemInfo.deviceUniqueIdentifier)
                .WithParameterValue("graphics_device_name", SystemInfo.graphicsDeviceName)
                .WithParameterValue("processor_type", SystemInfo.processorType);

            return evt;
        }

        public IAnalyticEventDataCollector CreatePanoramaUsedEvent(int routeId, bool allowPanorama, 
            AnalyticPanoramaModeType mode)
        {
            var evt = CreateEventDataCollector("panorama_used_event");

            // The enum mode is sent through its ToAnalyticValue mapping rather than as the raw
            // enum.
            evt.WithParameterValue("panorama_used_route_id",routeId)
                .WithParameterValue("panorama_used_setting",allowPanorama)
                .WithParameterValue("panorama_used_mode",mode.ToAnalyticValue());

            return evt;
        }

        public async Task SendAbTestingAnalyticsAsync(string group, string action)
        {
            var evt = CreateEventDataCollector("ab_testing");
            evt.WithParameterValue("ab_test_group",group)
                .WithParameterValue("ab_test_action",action);

            // BasicAnalyticEventDataCollector.SendAsync catches and logs publish failures, so this
            // await does not surface them.
            await evt.SendAsync();
        }

        public T CreateEventDataCollector<T>() where T : IGenericAnalyticsEventDataCollector
        {
            // The constraint does not include new(), so a T without a public parameterless
            // constructor fails here at run time instead of at compile time.
            var genericCollector = Activator.CreateInstance<T>();
            var dataCollector = CreateEventDataCollector(genericCollector.EventName);
            // Init must run before the instance is returned, because its DataCollector stays null
            // until Init is called.
            genericCollector.Init(dataCollector);
            return genericCollector;
        }

        public T CreateContextDataCollector<T>() where T : IGenericAnalyticsContextDataCollector
        {
            var genericCollector = Activator.CreateInstance<T>();
            var dataCollector = CreateContextDataCollector(genericCollector.ContextName);
            genericCollector.Init(dataCollector);
            return genericCollector;
        }

        private AnalyticEvent Create(string name)
        {
            // These two keys become the builder's InitParams, which HasCustomParams counts against
            // and which are passed to Clear.
            return new AnalyticEvent
            {
                Name = name,
                Parameters = new Dictionary<string, object>
                {
                    {"app_name", analyticConfig.AppNameType},
                    {"app_version", analyticConfig.AppVersion}
                }
            };
        }

        private AnalyticContext CreateContext(string name)
        {
            return new AnalyticContext
            {
                Name = name
            };
        }
    }
}
