/*
 * Maps a nullable trial-extension failure reason to display text from the dashboard localization
 * table, as an extension method. Four reasons each read their own key, while GeneralError and
 * every other value share the general dialog error key.
 */
using Sydenor.Backend.User.Subscription.TrialExtension;

namespace Sydenor.UI.Localizations
{
    /// <summary>
    /// Extension methods must be declared in a non-generic static class, so this class has to stay
    /// that way.
    /// </summary>
    public static class EnumLocalizationHelper
    {
        /// <summary>
        /// The translated text for a trial-extension failure reason. A null or unknown reason
        /// falls back to the general trial-extension error text.
        /// </summary>
        public static string ToLocalizationString(
            this ExtendTrialFailureReason? reason)
        {
            // A null reason matches no constant pattern and so reaches the discard arm. Any enum
            // member without its own arm also lands there until one is added.
            return reason switch
            {
                ExtendTrialFailureReason.UserNotInCampaign =>
                    Localizations.I18n.Dashboard.Get("userNotInCampaign"),
                ExtendTrialFailureReason.CampaignHasExpired =>
                    Localizations.I18n.Dashboard.Get("campaignHasExpired"),
                ExtendTrialFailureReason.AnotherVoucherAlreadyInUse =>
                    Localizations.I18n.Dashboard.Get("anotherVoucherAlreadyInUse"),
                ExtendTrialFailureReason.SubscriptionNotInTrial =>
                    Localizations.I18n.Dashboard.Get("subscriptionNotInTrial"),
                ExtendTrialFailureReason.GeneralError =>
                    Localizations.I18n.Dashboard.Get("extendedTrialDialogErrorMessage"),
                _ => Localizations.I18n.Dashboard.Get("extendedTrialDialogErrorMessage"),
            };
        }
    }
}
