/*
 * Why activating a returning-user bonus can fail.
 */
namespace Sydenor.Backend.User.Subscription.ReturningUserBonus
{
    public enum ActivateBonusFailureReason
    {
        UserNotInCampaign,
        GeneralError
    }
}
