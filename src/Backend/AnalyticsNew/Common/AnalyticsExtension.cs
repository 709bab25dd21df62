/*
 * Extension methods that turn Unity platform and purchase-failure enums into the string values
 * sent with analytics. ToAppAnalyticValue chains the other conversions. It maps RuntimePlatform to
 * AnalyticAppType, maps that to a label, and joins the label to a fixed prefix with an underscore.
 */
using Sydenor.Backend.AnalyticsNew.Model;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public static class AnalyticsExtension
    {
        /// <summary>
        /// The prefix that ToAppAnalyticValue places before the platform label.
        /// </summary>
        private const string AnalyticAppName = "SYDENOR-AR";
        public static string ToAnalyticValue(this AnalyticAppType value)
        {
            switch (value)
            {
                case AnalyticAppType.Ios:
                    return "iOS";
                case AnalyticAppType.Tvos:
                    return "tvOS";
                case AnalyticAppType.Osx:
                    return "OSX";
                case AnalyticAppType.Android:
                    return "Android";
                case AnalyticAppType.Desktop:
                    return "Desktop";
                default:
                    // Covers AnalyticAppType.Unknown and any enum value not listed above.
                    return "Unknown";
            }
        }
        public static string ToAnalyticValue(this PurchaseFailureReason value)
        {
            switch (value)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    return "purchasing_unavailable";
                case PurchaseFailureReason.ExistingPurchasePending:
                    return "existing_purchase_pending";
                case PurchaseFailureReason.ProductUnavailable:
                    return "product_unavailable";
                case PurchaseFailureReason.SignatureInvalid:
                    return "signature_invalid";
                case PurchaseFailureReason.UserCancelled:
                    return "user_cancelled";
                case PurchaseFailureReason.PaymentDeclined:
                    return "payment_declined";
                case PurchaseFailureReason.DuplicateTransaction:
                    return "duplicate_transaction";
                case PurchaseFailureReason.Unknown:
                    return "unknown";
                default:
                    // Unlisted PurchaseFailureReason members fall through here as the lowercased
                    // enum name, without the underscores the explicit cases use; a member named
                    // FooBar would give "foobar".
                    return value.ToString().ToLower();
            }
        }

        /// <summary>
        /// Produces "SYDENOR-AR_&lt;platform&gt;", for example "SYDENOR-AR_iOS"; platforms
        /// without a mapping give "SYDENOR-AR_Unknown".
        /// </summary>
        public static string ToAppAnalyticValue(this RuntimePlatform platform)
        {
            string platformSuffix = platform.ToAnalyticAppType().ToAnalyticValue();
            return $"{AnalyticAppName}_{platformSuffix}";
        }

        public static AnalyticAppType ToAnalyticAppType(this RuntimePlatform platform)
        {
            switch (platform)
            {
                // Editor and player share a label, so events raised in the Windows editor are
                // reported as Desktop.
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return AnalyticAppType.Desktop;

                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return AnalyticAppType.Osx;

                case RuntimePlatform.Android:
                    return AnalyticAppType.Android;

                case RuntimePlatform.IPhonePlayer:
                    return AnalyticAppType.Ios;

                case RuntimePlatform.tvOS:
                    return AnalyticAppType.Tvos;

                // Every platform not listed above lands here, which ToAnalyticValue then renders
                // as "Unknown".
                default:
                    return AnalyticAppType.Unknown;
            }
        }
    }
}
