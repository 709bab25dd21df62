/*
 * Hands out CancellationTokenSource instances for the root, operation and user-operation scopes,
 * and for named children of each scope by string id. Sources are addressed by
 * TokenSourceDefinition to cancel, cancel and dispose, or just dispose, and the whole provider is
 * also disposable.
 */
using System;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
  public interface ICancellationSourceProvider : IDisposable
    {
        CancellationTokenSource GetRootTokenSource();
        CancellationTokenSource GetCustomChildRootTokenSource(string id);
        CancellationTokenSource GetOperationTokenSource();
        CancellationTokenSource GetUserOperationTokenSource();
        CancellationTokenSource GetCustomChildUserOperationSource(string id);
        CancellationTokenSource GetCustomChildOperationSource(string id);

        // cancels
        void Cancel(TokenSourceDefinition tsId);
        void CancelAndDispose(TokenSourceDefinition tsId);
        void Dispose(TokenSourceDefinition tsId);
    }
}
