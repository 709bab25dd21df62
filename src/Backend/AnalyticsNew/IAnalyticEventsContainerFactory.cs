/*
 * Creates event containers and takes a user, the user's removal and the user's subscription
 * properties as inputs.
 */
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticEventsContainerFactory
    {
        AnalyticEventsContainer Create();

        void RegisterUser(UserData userData);
        void UnregisterUser();
        /// <summary>
        /// Only a UserSubscription is passed, so it is the sole input for this property update.
        /// </summary>
        void UpdateUserProperties(UserSubscription subscription);
    }
}
