/*
 * Declares an async cache of T keyed by string id, with reads, writes and several cleanups. The
 * reads are a normal get, a synchronous get and a forced refresh. The writes include an overload
 * that derives the new value from the current one through an async function. Cleanups remove
 * unused, oversize or all items, or mark one or all items invalid. Every async member takes an
 * optional CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCache<T>
    {
        Task<T> GetAsync(string id, CancellationToken ct = default);
        /// <summary>
        /// This is the only synchronous read, next to Exist.
        /// </summary>
        T Get(string id);

        Task<T> GetForceRefreshAsync(string id, CancellationToken ct = default);

        Task DeleteItemAsync(string id, CancellationToken ct = default);
        Task CleanUnusedItemsAsync(CancellationToken ct = default);
        Task CleanOversizeItemsAsync(CancellationToken ct = default);
        Task CleanUpAsync(CancellationToken ct = default);
        Task DeleteAllAsync(CancellationToken ct = default);
        Task InvalidateAllAsync(CancellationToken ct = default);
        Task InvalidateAsync(string id, CancellationToken ct = default);
        bool Exist(string id);

        Task<T> AddOrUpdateAsync(string id, T data, CancellationToken ct = default);
        /// <summary>
        /// The update function receives the current T and returns the new T asynchronously.
        /// </summary>
        Task<T> AddOrUpdateAsync(string id, Func<T, Task<T>> updateFnc, CancellationToken ct = default);
    }
}
