/*
 * Keeps one CancellationTokenSource per TokenSourceDefinition in a concurrent dictionary and
 * creates each one lazily on first request. A definition with a parent gets a source linked to the
 * parent's token, and the parent is created first if needed, so cancelling a parent reaches every
 * child. Cancel, CancelAndDispose and Dispose each act on one definition and then recurse into
 * every stored definition whose ParentId equals its Id. The last two also remove the entries, so
 * later requests build fresh sources.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    public class CancellationSourceProvider : ICancellationSourceProvider
    {
        private readonly ConcurrentDictionary<TokenSourceDefinition, CancellationTokenSource> sources;
        
        public CancellationSourceProvider()
        {
            sources = new ConcurrentDictionary<TokenSourceDefinition, CancellationTokenSource>();
        }
        
        public void Dispose()
        {
            // ToList snapshots the keys because CancelAndDispose removes entries; a key already
            // removed by a parent's recursion is skipped by the TryGetValue check.
            foreach (var key in sources.Keys.ToList())
            {
                CancelAndDispose(key);
            }
        }

        public CancellationTokenSource GetRootTokenSource()
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.RootTokenDefinition);
        }

        public CancellationTokenSource GetCustomChildRootTokenSource(string id)
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.RootTokenDefinition.GetChildDefinition(id));
        }

        private CancellationTokenSource GetTokenSource(TokenSourceDefinition tsId)
        {
            // With ConcurrentDictionary.GetOrAdd the factory can run on several threads at once,
            // but only one source is stored and returned for a definition.
            return sources.GetOrAdd(tsId, s => GenerateTokenSource(tsId));
        }

        private CancellationTokenSource GenerateTokenSource(TokenSourceDefinition tsId)
        {
            // Example: the user-operation definition has parent "OperationTokenSource", so its
            // source links to the operation source, which in turn links to a new root source.
            if (!tsId.HasParent)
                return new CancellationTokenSource();

            return CancellationTokenSource.CreateLinkedTokenSource(GetTokenSource(
                    tsId.GetParentDefinition()).Token);
        }

        public CancellationTokenSource GetOperationTokenSource()
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.OperationTokenDefinition);
        }

        public CancellationTokenSource GetUserOperationTokenSource()
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
        }

        public CancellationTokenSource GetCustomChildUserOperationSource(string id)
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.UserOperationTokenDefinition.GetChildDefinition(id));
        }
        
        public CancellationTokenSource GetCustomChildOperationSource(string id)
        {
            return GetTokenSource(CancellationTokenSourceDefinitions.OperationTokenDefinition.GetChildDefinition(id));
        }

        public void Cancel(TokenSourceDefinition tsId)
        {
            SelfAndChildDestroy(tsId, source => source.Cancel());
        }

        public void CancelAndDispose(TokenSourceDefinition tsId)
        {
            SelfAndChildDestroy(tsId, source =>
                {
                    source.Cancel();
                    source.Dispose();
                },
                definition =>
                {
                    sources.TryRemove(definition, out _);
                });
        }

        public void Dispose(TokenSourceDefinition tsId)
        {
            SelfAndChildDestroy(tsId, source =>
                {
                    source.Dispose();
                },
                definition =>
                {
                    sources.TryRemove(definition, out _);
                });
        }
        
        /// <summary>
        /// Returns at once when the definition has no stored source, and then its children are not
        /// visited either; the parent is handled before its children.
        /// </summary>
        private void SelfAndChildDestroy(TokenSourceDefinition tsId, Action<CancellationTokenSource> destroyAction, Action<TokenSourceDefinition> removalAction = null)
        {
            if(!sources.TryGetValue(tsId, out var source))
                return;
            
            destroyAction(source);
            removalAction?.Invoke(tsId);
            // Children are matched by ParentId against Id alone; the key snapshot is needed
            // because removalAction changes the dictionary during the loop.
            foreach (var key in sources.Keys.Where(k => k.HasParent && k.ParentId == tsId.Id).ToList())
            {
                SelfAndChildDestroy(key, destroyAction, removalAction);
            }
        }

        /// <summary>
        /// Number of sources currently stored.
        /// </summary>
        public int Count => sources.Count;
    }
}
