/*
 * Turns an in-app store exception into one localized message for the user and records failure
 * details on an optional analytics object. Every call first marks the subscription as not
 * purchased, then chooses text by exception type. Native store failures map their failure reason,
 * an in-progress purchase reuses the pending-purchase text, a deferred purchase gets its own
 * message, and a completion failure gets a binding-failure message. The deferred message is
 * returned unchanged. Any other message is wrapped in the generic purchase-failed text, and a type
 * that matches no case yields the unknown-error text.
 */
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.Dialog;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using UnityEngine.Purchasing;

namespace Sydenor.UI.Subscription
{
    public static class UISubscriptionHelper
    {
        public static string HandleException(this InAppStoreException exception, InAppSubscriptionPurchaseAnalytics analytics)
        {
            // Analytics may be null, and every analytics call here is null-conditional.
            analytics?.WithSubscriptionPurchased(false);

            var errorMessage = (string) null;
            var deferredMessage = (string) null;

            switch (exception)
            {
                case InAppNativePurchaseException nativeException:

                    analytics?.WithPurchaseFailureReason(nativeException.FailureReason);

                    // A reason without its own case gets the same unknown-error text as Unknown.
                    errorMessage = nativeException.FailureReason switch
                    {
                        PurchaseFailureReason.PurchasingUnavailable => I18n.Backend.Get("iapPurchaseFailureReasonPurchasingUnavailableErrorMessage"),
                        PurchaseFailureReason.ExistingPurchasePending => I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage"),
                        PurchaseFailureReason.ProductUnavailable => I18n.Backend.Get("iapPurchaseFailureReasonProductUnavailableErrorMessage"),
                        PurchaseFailureReason.SignatureInvalid => I18n.Backend.Get("iapPurchaseFailureReasonSignatureInvalidErrorMessage"),
                        PurchaseFailureReason.UserCancelled => I18n.Backend.Get("iapPurchaseFailureReasonUserCancelledErrorMessage"),
                        PurchaseFailureReason.PaymentDeclined => I18n.Backend.Get("iapPurchaseFailureReasonPaymentDeclinedErrorMessage"),
                        PurchaseFailureReason.DuplicateTransaction => I18n.Backend.Get("iapPurchaseFailureReasonDuplicateTransactionErrorMessage"),
                        PurchaseFailureReason.Unknown => I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage"),
                        _ => I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage")
                    };

                    break;

                case InAppPurchaseInProgressException _:
                    errorMessage = I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage");
                    break;

                case InAppDeferredPurchaseException _:
                    analytics?.WithPurchaseDeferred(true);
                    // Only deferredMessage is set here, so the deferred text skips the wrapping
                    // below and is returned as it is.
                    deferredMessage = I18n.Backend.Get("subscriptionDeferredPurchaseMessage");
                    break;

                case InAppPurchaseCompletionException _:
                    analytics?.WithBindingFailureReason();
                    errorMessage = I18n.Backend.Get("iapPurchaseBindingFailureReasonUnspecifiedErrorMessage");
                    break;
            }

            // For PaymentDeclined, the declined text is inserted into
            // subscriptionPurchaseFailedErrorMessage. For an exception type with no case,
            // errorMessage stays null and the unknown-error text is returned.
            if (string.IsNullOrEmpty(deferredMessage))
            {
                deferredMessage = string.IsNullOrEmpty(errorMessage)
                    ? I18n.Dashboard.Get("iapPurchaseFailureReasonUnknownErrorMessage")
                    : I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", errorMessage);
            }

            return deferredMessage;
        }
    }
}
