using Sydenor.RemoteConfig;

namespace Sydenor.ABTesting
{
    /// <summary>
    /// Hands out the current remote-config store, which its provider may replace after a fetch.
    /// </summary>
    public interface IRuntimeConfigStoreProvider
    {
        IRuntimeConfig Store { get; }
    }
}
