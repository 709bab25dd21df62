/*
 * Prepares analytic events for Snowplow. Events whose names are not in AllEvents are dropped by
 * returning null. An accepted event is cloned, rewritten by any custom step for its name, and then
 * has its parameters trimmed: listed names keep only their allowed keys, and other names lose
 * app_name and app_version. Null events and events without a name are returned unchanged, without
 * cloning or filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Model;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    [UsedImplicitly]
    public class SnowplowEventPreprocessor : ISnowplowEventPreprocessor
    {
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        private readonly Dictionary<string, HashSet<string>> eventParamFilter;
        private readonly Dictionary<string, Action<AnalyticEvent>> customProcess;
        private readonly HashSet<string> snowplowEventsFilter;
        
        public SnowplowEventPreprocessor()
        {
            // These are allow-lists by event name. The empty set for app_started strips all of its
            // parameters.
            eventParamFilter = new Dictionary<string, HashSet<string>>
            {
                {"interaction_event", new HashSet<string> {"ui_id", "interaction_id", "interaction_element_type"}},
                {"element_displayed_event", new HashSet<string> {"element_name", "element_type", "parent_screen"}},
                {"app_started", new HashSet<string>()}
            };
            // Custom steps run before filtering, so interaction_element_type, which is copied from
            // element_name, survives the interaction_event allow-list while element_name itself is
            // dropped.
            customProcess = new Dictionary<string, Action<AnalyticEvent>>
            {
                {"interaction_event", InteractionEventCustomProcess}
            };
            snowplowEventsFilter = new HashSet<string>(AnalyticConstants.SnowplowEvents.AllEvents);
            if (AnalyticsLog.IsDebugEnabled)
            {
                AnalyticsLog.Debug("Snowplow: enabled events are only: {List}", string.Join(", ", snowplowEventsFilter));
            }
        }

        private static void InteractionEventCustomProcess(AnalyticEvent ae)
        {
            if (ae.Parameters.ContainsKey("element_name"))
            {
                // Dictionary.Add throws ArgumentException if interaction_element_type is already
                // present.
                ae.Parameters.Add("interaction_element_type", ae.Parameters["element_name"]);
            }
            if (ae.Parameters.ContainsKey("interaction_id"))
            {
                if (!string.IsNullOrEmpty((string) ae.Parameters["interaction_id"]))
                {
                    // Replace removes every occurrence, not only a prefix; for example App_CTA_Buy
                    // becomes Buy.
                    ae.Parameters["interaction_id"] = ((string) ae.Parameters["interaction_id"]).Replace("App_CTA_", string.Empty);
                }
            }
        }
        
        public AnalyticEvent Process(AnalyticEvent ae)
        {
            if (ae != null && !string.IsNullOrEmpty(ae.Name))
            {
                // A null result means the event must not be sent to Snowplow.
                if (!snowplowEventsFilter.Contains(ae.Name)) return null;
                var clonedAe = ae.Clone();
                ProcessCustom(clonedAe);
                ProcessFilter(clonedAe);
                return clonedAe;
            }
            else
            {
                return ae;
            }
        }

        private void ProcessCustom(AnalyticEvent ae)
        {
            if (customProcess.TryGetValue(ae.Name, out var cp))
            {
                cp.Invoke(ae);
            }
        }
        
        private void ProcessFilter(AnalyticEvent ae)
        {
            if (!eventParamFilter.ContainsKey(ae.Name))
            {
                // ToDictionary builds a new dictionary and assigns it to the clone.
                ae.Parameters = ae.Parameters
                    .Where(p => p.Key != "app_name" && p.Key != "app_version")
                    .ToDictionary(g => g.Key, g => g.Value);
            }
            else
            {
                ae.Parameters = ae.Parameters
                    .Where(p => eventParamFilter[ae.Name].Contains(p.Key))
                    .ToDictionary(p => p.Key, p => p.Value);
            }
        }
    }
}
