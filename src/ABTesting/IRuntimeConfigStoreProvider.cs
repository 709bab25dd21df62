using Sydenor.RemoteConfig;

namespace Sydenor.ABTesting
{
    /// <summary>
    /// Gives the current runtime configuration store, whose values may change once a fetch
    /// completes.
    /// </summary>
    public interface IRuntimeConfigStoreProvider
    {
        IRuntimeConfig Store { get; }
    }
}
