using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// A job waiting in a cache's queue; CommonCompletionTask completes once the job has been
    /// dispatched.
    /// </summary>
    internal abstract class BaseCacheResolve
    {
        protected BaseCacheResolve(CacheJobType type, CancellationToken cancellationToken)
        {
            Type = type;
            CancellationToken = cancellationToken;
        }

        public CacheJobType Type { get; }

        public CancellationToken CancellationToken { get; }

        public abstract Task CommonCompletionTask { get; }
    }

    /// <summary>
    /// A queued query; its completion carries the task that yields the item.
    /// </summary>
    internal class CacheItemQueryResolve<T> : BaseCacheResolve
    {
        public CacheItemQueryResolve(CacheItemQuery query, CancellationToken cancellationToken)
            : base(CacheJobType.Query, cancellationToken)
        {
            Query = query;
        }

        public CacheItemQuery Query { get; }

        public TaskCompletionSource<Task<ISydenorCacheItem<T>>> CompletionSource { get; } =
            new TaskCompletionSource<Task<ISydenorCacheItem<T>>>(TaskCreationOptions.RunContinuationsAsynchronously);

        public override Task CommonCompletionTask => CompletionSource.Task;

        public override string ToString()
        {
            return Query.ToString();
        }
    }

    /// <summary>
    /// A queued manipulation; its completion carries the task doing the change.
    /// </summary>
    internal class ManipulationCacheResolve : BaseCacheResolve
    {
        public ManipulationCacheResolve(CacheManipulation manipulation, CancellationToken cancellationToken)
            : base(CacheJobType.Manipulation, cancellationToken)
        {
            Manipulation = manipulation;
        }

        public CacheManipulation Manipulation { get; }

        public TaskCompletionSource<Task> CompletionSource { get; } =
            new TaskCompletionSource<Task>(TaskCreationOptions.RunContinuationsAsynchronously);

        public override Task CommonCompletionTask => CompletionSource.Task;

        public override string ToString()
        {
            return Manipulation.ToString();
        }
    }
}
