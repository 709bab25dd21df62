/*
 * In-app store lifecycle, from Initializing to ready, failed or disposed.
 */
namespace Sydenor.Backend.User.Subscription.Store
{
    public enum InAppStoreState
    {
        Initializing,
        ReadyToUse,
        InitializationFailed,
        Disposed
    }
}
