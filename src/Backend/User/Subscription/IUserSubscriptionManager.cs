/*
 * Subscription state and purchases: reads the current subscription, optionally forcing a fresh
 * fetch, lists in-app plans and buys one, extends a trial by campaign id, and checks for, then
 * tries to activate, a returning-user bonus.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.ReturningUserBonus;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.User.Subscription.TrialExtension;

namespace Sydenor.Backend.User.Subscription
{
    public interface IUserSubscriptionManager
    {
        bool CanPurchaseSubscriptionInApp { get; }
        
        UserSubscription UserSubscription { get; }
        
        IReadOnlyCollection<SubscriptionPlan> InAppSubscriptionPlans { get; }

        Task<bool> PurchasePlan(SubscriptionPlan plan);
        
        Task<UserSubscription> GetUserSubscriptionAsync(bool forceFresh = false);

        Task<ExtendTrialApiGatewayOperationResult> ExtendTrial(string campaignId);
        
        bool IsReturningUserBonusAvailable();
        Task<ActivateBonusApiGatewayOperationResult> TryActivateReturningUserBonus();
    }
}
