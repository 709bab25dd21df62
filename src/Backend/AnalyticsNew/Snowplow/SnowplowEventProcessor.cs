/*
 * Turns an AnalyticEvent into a Snowplow IEvent. Names with a native handler (only
 * element_displayed_event) become mobile screen views. All other names become an Unstructured
 * event whose schema comes from the name and Version, with contexts from the factory. The
 * processor keeps the last screen view so that each new one links to its predecessor, and a lock
 * guards that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AnalyticsNew.Snowplow.NativeEvent;
using SnowplowTracker.Events;
using SnowplowTracker.Payloads;
using SnowplowTracker.Payloads.Contexts;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    [UsedImplicitly]
    public class SnowplowEventProcessor : ISnowplowEventProcessor
    {
        /// <summary>
        /// Example: name "app_started", version "1-0-0" gives
        /// iglu:com.sydenor/app_started/jsonschema/1-0-0.
        /// </summary>
        private const string DefaultEventSchemaFormat = "iglu:com.sydenor/{0}/jsonschema/{1}";
        
        private readonly ISnowplowContextFactory contextFactory;
        private readonly Dictionary<string, Func<AnalyticEvent, IEvent>> nativeEventProcessor;
        
        private readonly object lastScreenViewLock;
        private MobileScreenView lastScreenView;
        
        public SnowplowEventProcessor(ISnowplowContextFactory contextFactory)
        {
            this.contextFactory = contextFactory;
            nativeEventProcessor = new Dictionary<string, Func<AnalyticEvent, IEvent>>
            {
                {"element_displayed_event", ScreenViewProcessor}
            };
            lastScreenViewLock = new object();
        }

        public IEvent Process(AnalyticEvent ae)
        {
            // A null event yields null instead of an event.
            if (ae == null) return null;
            if (HasNativeEvent(ae.Name))
            {
                return nativeEventProcessor[ae.Name].Invoke(ae);
            }
            return new Unstructured()
                .SetCustomContext(contextFactory.GetCustomContext(ae.Name))
                .SetEventData(new SelfDescribingJson(string.Format(DefaultEventSchemaFormat, ae.Name, ae.Version), ae.Parameters));
        }

        private bool HasNativeEvent(string name)
        {
            return nativeEventProcessor.ContainsKey(name);
        }

        private IEvent ScreenViewProcessor(AnalyticEvent ae)
        {
            List<IContext> customContext = contextFactory.GetCustomContext(ae.Name);
            // Adds an app_element_context, version 1-0-0, holding every parameter except
            // element_name. After preprocessing, those are element_type and parent_screen.
            customContext.Add(BasicSnowplowContextFactory.CreateAdhocContext("app_element_context",
                ae.Parameters.Where(g => g.Key != "element_name").ToDictionary(g => g.Key, g => g.Value), "1-0-0"));
            // The lock makes reading the predecessor, building the new view and storing it one
            // step, so two concurrent views never link to the same predecessor.
            lock (lastScreenViewLock)
            {
                // The indexers throw KeyNotFoundException if element_name or element_type is
                // missing. The as casts turn non-string values into null, and WithName and
                // WithType then ignore them.
                lastScreenView = new MobileScreenView(lastScreenView)
                    .WithName(ae.Parameters["element_name"] as string)
                    .WithType(ae.Parameters["element_type"] as string);
                return lastScreenView.Build(customContext);
            }
        }
    }
}
