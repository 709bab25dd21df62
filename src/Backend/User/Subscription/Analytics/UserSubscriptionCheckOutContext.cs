/*
 * Collects the amount and currency of a checkout as analytics parameters and attaches them to the
 * successful and failed checkout events. Calls chain, since each With method returns the context
 * itself.
 */
using System.Globalization;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;

namespace Sydenor.Backend.User.Subscription.Analytics
{
    /// <summary>
    /// Amount and currency of a subscription checkout, attached to the checkout events.
    /// </summary>
    [UsedImplicitly]
    public class UserSubscriptionCheckOutContext : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "checkout_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            // The base Init runs first because it prepares the DataCollector that the next calls
            // use.
            base.Init(contextDataCollector);
            DataCollector.WithApplyFor("checkout_succesful")
                         .WithApplyFor("checkout_failed");
        }

        public UserSubscriptionCheckOutContext WithAmount(decimal amount)
        {
            // Formatted with the invariant culture, so 9.99m is always sent as "9.99", never
            // "9,99".
            DataCollector.WithParameterValue("amount", amount.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public UserSubscriptionCheckOutContext WithCurrency(string currency)
        {
            DataCollector.WithParameterValue("currency", currency);
            return this;
        }
    }
}
