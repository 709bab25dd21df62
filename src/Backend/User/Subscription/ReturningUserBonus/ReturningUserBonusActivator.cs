/*
 * Decides whether a user with a lapsed subscription qualifies for the returning-user bonus, and
 * separately sends the activation request. IsBonusAvailable works only from the subscription, the
 * current time and a runtime config threshold. TryActivate turns each outcome of the gateway call,
 * including exceptions, into an ActivateBonusApiGatewayOperationResult instead of throwing.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.ABTesting;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.User.Subscription.ReturningUserBonus
{
    public class ReturningUserBonusActivator
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        // default value if the config key fails to get
        private const float DefaultMinDaysOfInactivity = 7f;

        private readonly HttpRequestManager requestManager;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        private readonly IRuntimeConfigStoreProvider storeProvider;

        public ReturningUserBonusActivator(
            HttpRequestManager requestManager,
            ICurrentDateTimeProvider dateTimeProvider,
            IRuntimeConfigStoreProvider storeProvider)
        {
            this.requestManager = requestManager;
            this.dateTimeProvider = dateTimeProvider;
            this.storeProvider = storeProvider;
        }

        public bool IsBonusAvailable(UserSubscription userSubscription)
        {
            if (userSubscription == null)
                return false;

            if (userSubscription.IsValid)
                return false;

            // A cancellation timestamp of zero is treated as no cancellation, so there is no
            // inactivity period to measure.
            if (userSubscription.CancelledAtUnix == 0)
                return false;

            // The bonus is offered at most once per subscription; after activation this returns
            // false.
            if (userSubscription.HasActivatedReturningUserBonus)
                return false;

            // The clock gives milliseconds while CancelledAtUnix is in seconds, so each is
            // converted with its own unit before subtracting.
            var currentTime = TimeSpan.FromMilliseconds(dateTimeProvider.UnixTimeMilliseconds());
            var cancelledAt = TimeSpan.FromSeconds(userSubscription.CancelledAtUnix);
            var timeElapsedSinceCancel = currentTime - cancelledAt;
            float minDaysOfInactivity = storeProvider.Store.GetFloat(
                "DAYS_INACTIVE_FOR_REACTIVATION_BONUS",
                DefaultMinDaysOfInactivity);

            // Example: cancelled at 1,000,000 s and now 1,691,200,000 ms (1,691,200 s) gives
            // 691,200 s, which is 8 days. That meets the default 7-day threshold. The threshold
            // can be fractional because it is a float.
            return minDaysOfInactivity <= timeElapsedSinceCancel.TotalDays;
        }

        public async Task<ActivateBonusApiGatewayOperationResult> TryActivate()
        {
            try
            {
                // A null result from SendAsync is replaced by a GeneralError result, so callers
                // never get null.
                return await new ActivateBonusApiGatewayOperation()
                           .SendAsync(requestManager, QueueId.ServiceRequests)
                           .ConfigureAwait(false)
                       ?? new ActivateBonusApiGatewayOperationResult(ActivateBonusFailureReason.GeneralError);
            }
            catch (ActivateBonusApiGatewayOperationException apiGatewayException)
            {
                // Gateway validation failures keep both the HTTP status and the parsed failure
                // reason.
                return new ActivateBonusApiGatewayOperationResult(
                    apiGatewayException.HttpStatusCode,
                    apiGatewayException.FailureReason);
            }
            catch (Exception exception)
            {
                // Any other failure is logged and reported with GeneralError and no status code,
                // so Success is false.
                Log.Warn(exception, "Failed to complete Activate Bonus API operation");
                return new ActivateBonusApiGatewayOperationResult(ActivateBonusFailureReason.GeneralError);
            }
        }
    }
}
