/*
 * Adds an "error_reason" parameter as context for six failure events (login, registration,
 * profile, checkout and two sensor connection ones). Init must run before WithErrorReason.
 */
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Common;

namespace Sydenor.Backend.AnalyticsNew.Basic
{
    [UsedImplicitly]
    public class EventFailedContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        private const string UnknownReason = "Unknown reason";

        public override string ContextName => "event_failed_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);

            DataCollector.WithApplyFor("login_failed")
                         .WithApplyFor("registration_failed")
                         .WithApplyFor("user_profile_set_failed")
                         .WithApplyFor("checkout_failed")
                         .WithApplyFor("sensor_connection_failed")
                         .WithApplyFor("sensor_auto_connection_failed");
        }
        
        public EventFailedContextCollector WithErrorReason(string reason)
        {
            // A null or empty reason is stored as "Unknown reason".
            DataCollector.WithParameterValue("error_reason", string.IsNullOrEmpty(reason) ? UnknownReason : reason);
            
            return this;
        }
    }
}
