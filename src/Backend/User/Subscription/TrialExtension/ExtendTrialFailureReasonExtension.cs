/*
 * Maps the server's snake_case error codes to ExtendTrialFailureReason. The comparison is exact
 * and case-sensitive, and every other value, including null, which matches no constant pattern,
 * becomes GeneralError.
 */
namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public static class ExtendTrialFailureReasonExtension
    {
        public static ExtendTrialFailureReason ParseString(string value)
        {
            // For example, "campaign_has_expired" gives CampaignHasExpired, while
            // "Campaign_Has_Expired" gives GeneralError.
            var reason = value switch
            {
                "user_not_in_campaign" => ExtendTrialFailureReason.UserNotInCampaign,
                "campaign_has_expired" => ExtendTrialFailureReason.CampaignHasExpired,
                "another_voucher_already_in_use" => ExtendTrialFailureReason.AnotherVoucherAlreadyInUse,
                "subscription_not_in_trial" => ExtendTrialFailureReason.SubscriptionNotInTrial,
                _ => ExtendTrialFailureReason.GeneralError
            };
            
            return reason;
        }
    }
}
