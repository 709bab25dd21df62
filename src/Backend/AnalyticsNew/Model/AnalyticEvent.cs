/*
 * A single analytic event: a name plus a parameter dictionary, written as "name" and "params".
 * Version is left out of the Google JSON by its attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.AnalyticsNew.Google;

namespace Sydenor.Backend.AnalyticsNew.Model
{
    [Serializable]
    public class AnalyticEvent : IAnalyticItem
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        public override string ToString()
        {
            // Only the parameter count is printed, never the values; a null dictionary prints 0.
            return $"{nameof(Name)}: {Name}, ParametersCount: {Parameters?.Count ?? 0}";
        }

        [DataMember(Name = "params")]
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        [GoogleAnalyticsIgnoreProperties]
        public string Version { get; set; } = "1-0-0";
    }
}
