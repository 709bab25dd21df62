/*
 * Fronts a CancellationSourceProvider for a three-level token hierarchy: root, API operations
 * under root, and user operations under API operations. Cancelling a level goes through the
 * provider, which also cancels every stored child source under it, so CancelAll reaches all
 * tokens. Custom child tokens are keyed by an id under a chosen level. With reinit they are
 * cancelled, disposed and removed, so the next Get call builds a fresh source. UserInit disposes
 * and removes the user-operation level so that new user tokens start uncancelled.
 */
using System.Threading;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Common.Cancellation
{
    public class CancellationManager : ICancellationManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly ICancellationSourceProvider cancellationSourceProvider;

        public CancellationManager(ICancellationSourceProvider cancellationSourceProvider)
        {
            // Falls back to the IoC container when no provider is passed in.
            this.cancellationSourceProvider = cancellationSourceProvider ?? IoC.Get<ICancellationSourceProvider>();
        }
        
        public void CancelAllOperations()
        {
            // The sources stay stored but cancelled, so later GetOperationToken calls return an
            // already-cancelled token until that level is disposed.
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.OperationTokenDefinition);
            Log.Info("All API operation was canceled");
        }
        
        public void CancelAllUserOperation()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            
            Log.Info("All user operation was canceled");
        }

        public void CancelAll()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.RootTokenDefinition);
            
            Log.Info("All tokens was canceled");
        }

        public void CancelCustomChildUserToken(string id, bool reinit = false)
        {
            // Example: id "upload" gives the definition ("upload", "UserOperationTokenSource"),
            // the same key GetCustomChildUserOperationToken("upload") looks up.
            var definition = CancellationTokenSourceDefinitions.UserOperationTokenDefinition.GetChildDefinition(id);
            
            CancelCustomToken(definition, reinit);
            
            Log.Info("Custom user operation token with id {0} was canceled", id);
        }
        
        public void CancelCustomChildOperationToken(string id, bool reinit = false)
        {
            var definition = CancellationTokenSourceDefinitions.OperationTokenDefinition.GetChildDefinition(id);
            
            CancelCustomToken(definition, reinit);
            
            Log.Info("Custom operation token with id {0} was canceled", id);
        }
        
        public void CancelCustomChildRootToken(string id, bool reinit = false)
        {
            var definition = CancellationTokenSourceDefinitions.RootTokenDefinition.GetChildDefinition(id);
            
            CancelCustomToken(definition, reinit);
            
            Log.Info("Custom root token with id {0} was canceled", id);
        }

        /// <summary>
        /// Without reinit the source stays in the provider and its token stays cancelled; reinit
        /// removes it so it can be created again.
        /// </summary>
        private void CancelCustomToken(TokenSourceDefinition tsd, bool reinit)
        {
            if(reinit)
                cancellationSourceProvider.CancelAndDispose(tsd);
            else
                cancellationSourceProvider.Cancel(tsd);
        }

        /// <summary>
        /// Dispose without Cancel: current user tokens are not signalled, but the sources and their
        /// children are removed, so the next user-operation token comes from a new source linked to
        /// the operation token.
        /// </summary>
        public void UserInit()
        {
            cancellationSourceProvider.Dispose(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            
            Log.Info("All user operation was disposed / restarted");
        }
        
        public CancellationToken GetOperationToken()
        {
            // The provider creates the source, and any missing parents, on first request.
            return cancellationSourceProvider.GetOperationTokenSource().Token;
        }
        
        public CancellationToken GetUserOperationToken()
        {
            return cancellationSourceProvider.GetUserOperationTokenSource().Token;
        }
        
        public CancellationToken GetRootToken()
        {
            return cancellationSourceProvider.GetRootTokenSource().Token;
        }

        public CancellationToken GetCustomChildUserOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildUserOperationSource(id).Token;
        }
        public CancellationToken GetCustomChildOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildOperationSource(id).Token;
        }
        public CancellationToken GetCustomChildRootToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildRootTokenSource(id).Token;
        }

        /// <summary>
        /// The provider's Dispose cancels, disposes and removes every source it holds.
        /// </summary>
        public void Dispose()
        {
            cancellationSourceProvider?.Dispose();
        }
    }
}
