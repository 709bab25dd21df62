/*
 * Records an analytics event when the user picks a country code that differs from the one the
 * server prefilled. SetCountryCodes writes both values into one event collector and marks the
 * event as pending. Send dispatches the event without awaiting it, and does nothing if no
 * difference was recorded.
 */
using System;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Common.Misc.Analytics
{
    public class CountryCodeAnalytics : ICountryCodeAnalytics
    {
        private const string EventName = "user_country_code_manually_selected_event";
        
        private const string PrefilledCountryCode = "prefilled_country_code";
        private const string UserSelectedCountryCode = "user_selected_country_code";
        
        private readonly IAnalyticEventDataCollector eventDataCollector;
        
        private bool isSomethingToSend;

        public CountryCodeAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // Throws when the manager is null or returns no collector.
            var dataCollector = analyticEventManager?.CreateEventDataCollector(EventName);
            
            if (dataCollector == null)
                throw new ArgumentNullException(nameof(analyticEventManager));

            eventDataCollector = dataCollector;
        }

        public void SetCountryCodes(string serverCountryCode, string selectedCountryCode)
        {
            // A null server code becomes empty, so any selection other than an empty one counts as
            // a change; the comparison ignores case under the current culture.
            serverCountryCode ??= string.Empty;
            
            if(string.Equals(serverCountryCode, selectedCountryCode, StringComparison.CurrentCultureIgnoreCase)) return;
            
            eventDataCollector.WithParameterValue(PrefilledCountryCode, serverCountryCode);
            eventDataCollector.WithParameterValue(UserSelectedCountryCode, selectedCountryCode);
            
            isSomethingToSend = true;
        }
        
        public void Send()
        {
            if(!isSomethingToSend) return;
            
            // Started without awaiting, so Send returns before the event is delivered.
            eventDataCollector.SendAsync().AsyncCall(null, null);
        }
    }
}
