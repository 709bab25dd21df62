/*
 * Builds one analytics event about an in-app subscription purchase attempt by recording named
 * parameters on a single collector, which the constructor obtains from the analytic event manager.
 * Each With method sets one parameter and returns the same instance, so calls can be chained
 * before a final SendAsync. SendAsync sends the event only if the purchased flag was recorded.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Model;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription
{
    [Obsolete(message: "This event is relevant for GA only and will be removed after migration on SNOWPLOW. Please use UserSubscriptionManager.SendCheckOut... methods. ")]
    public class InAppSubscriptionPurchaseAnalytics
    {
        /// <summary>
        /// Event and parameter names as recorded by the collector; the parameter constants are the
        /// keys used by the With methods and by the check in SendAsync.
        /// </summary>
        public const string EventName = "in_app_subscription_purchase_event";
        public const string SubscriptionPurchased = "subscription_purchased";
        public const string PurchaseDeferred = "purchase_deferred";
        public const string PurchaseFailureReason = "purchase_failure_reason";
        public const string BindingFailureReason = "binding_failure_reason";

        private readonly AnalyticsNew.IAnalyticEventDataCollector eventDataCollector;

        public InAppSubscriptionPurchaseAnalytics(AnalyticsNew.IAnalyticEventManager analyticEventManager)
        {
            // A null manager and a manager that returns no collector both end in the same
            // ArgumentNullException, so every constructed instance holds a collector.
            var collector = analyticEventManager?.CreateEventDataCollector(EventName);
            eventDataCollector = collector ?? throw new ArgumentNullException(nameof(analyticEventManager));
        }

        public InAppSubscriptionPurchaseAnalytics WithSubscriptionPurchased(bool subscriptionPurchased)
        {
            eventDataCollector.WithParameterValue(SubscriptionPurchased, subscriptionPurchased);

            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithPurchaseFailureReason(PurchaseFailureReason? reason)
        {
            // A null reason is still recorded, with null as the parameter value, rather than being
            // skipped.
            eventDataCollector.WithParameterValue(PurchaseFailureReason, reason?.ToAnalyticValue());

            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithBindingFailureReason()
        {
            // Always records the fixed value "unspecified"; this method takes no reason from the
            // caller.
            eventDataCollector.WithParameterValue(BindingFailureReason, "unspecified");

            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithPurchaseDeferred(bool purchaseDeferred)
        {
            eventDataCollector.WithParameterValue(PurchaseDeferred, purchaseDeferred);

            return this;
        }

        public async Task SendAsync()
        {
            // Nothing is sent unless WithSubscriptionPurchased has put its parameter on the
            // collector; in that case the task completes without sending.
            if (eventDataCollector.ContainParams(SubscriptionPurchased))
                await eventDataCollector.SendAsync();
        }
    }
}
