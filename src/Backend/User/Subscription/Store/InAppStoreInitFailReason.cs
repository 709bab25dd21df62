/*
 * Reasons in-app store initialization fails, None being the zero default.
 */
namespace Sydenor.Backend.User.Subscription.Store
{
    public enum InAppStoreInitFailReason
    {
        None,
        PurchasingDisabled,
        ProductsMisconfiguration,
        AppNotSupported,
        ServiceDisconnected,
        Unknown
    }
}
