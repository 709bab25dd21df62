/*
 * Sends one "ab_testing" analytics event carrying the assigned test group and the action taken.
 * The event is built on the collector the base class provides and sent through it.
 */
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.UI {
    /// <summary>
    /// Analytics for specific ABTesting
    /// </summary>
    [System.Obsolete("Please use IAnalyticEventManager.SendAbTestingAnalyticsAsync")]
    public class ABTestingAnalytics : SimpleAnalyticsBase {
        string analyticsAction = null;
        string assignedGroup = null;

        /// <summary>
        /// The base class receives the event manager and the "ab_testing" event name; this class
        /// keeps only the two parameter values.
        /// </summary>
        public ABTestingAnalytics(IAnalyticEventManager analyticEventManager, string assignedGroup, string analyticsAction) : base(analyticEventManager, "ab_testing") {
            this.analyticsAction = analyticsAction;
            this.assignedGroup = assignedGroup;
        }

        public override async Task Send() {
            // Both parameters go onto the shared collector before sending. Awaiting SendAsync lets
            // failures reach the caller of Send.
            eventDataCollector.WithParameterValue("ab_test_group", assignedGroup)
                .WithParameterValue("ab_test_action", analyticsAction);
            await eventDataCollector.SendAsync();
        }
    }
}
