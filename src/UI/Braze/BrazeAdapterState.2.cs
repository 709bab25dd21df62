/*
 * Adapter states None, Initializing, InitializationFailed and Ready; None is zero.
 */
namespace Sydenor.UI.Braze
{
    public enum BrazeAdapterState
    {
        None,
        Initializing,
        InitializationFailed,
        Ready
    }
}
