using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking
{
    /// <summary>
    /// Defines a service for checking if remote server is reachable and available.
    /// Supports any HTTP(s) endpoints
    /// </summary>
    public interface IApiCheckingService
    {
        /// <summary>
        /// The timeout limits one check, separate from the token.
        /// </summary>
        Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default);
    }
}
