/*
 * Reasons a trial extension can fail, from campaign issues to general errors.
 */
namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public enum ExtendTrialFailureReason
    {
        UserNotInCampaign,
        CampaignHasExpired,
        AnotherVoucherAlreadyInUse,
        SubscriptionNotInTrial,
        GeneralError
    }
}
