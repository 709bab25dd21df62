/*
 * Reasons a trial extension can fail. GeneralError is the fallback for any unrecognised server
 * code.
 */
namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public enum ExtendTrialFailureReason
    {
        GeneralError,

        UserNotInCampaign,

        CampaignHasExpired,

        AnotherVoucherAlreadyInUse,

        SubscriptionNotInTrial
    }
}
