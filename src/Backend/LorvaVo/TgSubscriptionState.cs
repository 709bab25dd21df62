/*
 * Maps the login-state strings received from the server onto TgLoginStatus values, and picks the
 * localised limited-access message for a status. It also defines the status-and-subscription pair
 * that TgManager keeps.
 */
using JetBrains.Annotations;
using System;

namespace Sydenor.Backend.LorvaVo {
    public static class TgSubscriptionStateExtension {
        const string Unknown = "unknown";
        const string B2CNotLogged = "B2C_NOT_LOGGED";
        const string B2CAdmin = "B2C_ADMIN";
        const string B2CSharing = "B2C_SHARING";
        const string B2BNotLogged = "B2B_NOT_LOGGED";
        const string B2BLogged = "B2B_LOGGED";

        [UsedImplicitly]
        public static TgLoginStatus ToLoginStatus(this string state) {
            switch (state) {
                case Unknown:
                    return TgLoginStatus.Unknown;
                case B2CNotLogged:
                    return TgLoginStatus.B2CNotLogged;
                case B2CAdmin:
                    return TgLoginStatus.B2CAdmin;
                case B2CSharing:
                    return TgLoginStatus.B2CSharing;
                case B2BNotLogged:
                    return TgLoginStatus.B2BNotLogged;
                case B2BLogged:
                    return TgLoginStatus.B2BLogged;
                default:
                    return TgLoginStatus.Unknown;
            }
        }

        /// <summary>
        /// Both B2C logged-in statuses share one message key, and B2BLogged uses the facility key.
        /// Any other status, including Unknown, throws ArgumentOutOfRangeException, so call this
        /// only for the three logged-in statuses.
        /// </summary>
        public static string GetLimitedAccessMessage(this TgLoginStatus loginStatus) {
            switch (loginStatus) {
                case TgLoginStatus.B2CAdmin:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessLorvavo");
                case TgLoginStatus.B2CSharing:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessLorvavo");
                case TgLoginStatus.B2BLogged:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessLorvavoFacility");
                default:
                    throw new ArgumentOutOfRangeException(nameof(loginStatus), loginStatus, null);
            }
        }
    }

    /// <summary>
    /// Mutable fields filled by TgManager.InitializeSubscription and read by its static checks.
    /// </summary>
    public class TgSubscriptionStatusData {
        public TgLoginStatus TgLoginStatus;
        public bool SubscriptionActive;
    }
}
