/*
 * In-app store kinds, None being the zero default.
 */
namespace Sydenor.Backend.User.Subscription.Store
{
    public enum InAppStoreType
    {
        None,
        AppStore,
        GooglePlay
    }
}
