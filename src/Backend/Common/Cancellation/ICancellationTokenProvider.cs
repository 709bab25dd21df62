using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Hands out the shared cancellation tokens: the operation token is cancelled when all API
    /// operations stop, the user-operation token also when the user's session ends.
    /// </summary>
    public interface ICancellationTokenProvider
    {
        CancellationToken GetOperationToken();

        CancellationToken GetUserOperationToken();

        /// <summary>
        /// A child of the user-operation token under the given id, cancelled with it or on its own.
        /// </summary>
        CancellationToken GetCustomChildUserOperationToken(string id);
    }
}
