/*
 * Cancellation operations on top of token providing and disposal. Operations, user operations or
 * everything can be cancelled, as can named child tokens under the user, operation or root scope.
 * Each named-child call takes an optional reinit flag, which defaults to false.
 */
using System;
using NLog.Targets.Wrappers;

namespace Sydenor.Backend.Common.Cancellation
{
    public interface ICancellationManager : ICancellationTokenProvider, IDisposable
    {
        void CancelAllOperations();
        void CancelAllUserOperation();
        void CancelAll();

        void CancelCustomChildUserToken(string id, bool reinit = false);
        void CancelCustomChildOperationToken(string id, bool reinit = false);
        void CancelCustomChildRootToken(string id, bool reinit = false);
    
        void UserInit();
    }
}
