/*
 * Validates an HTTP response asynchronously; the plain Task result means any outcome reaches the
 * caller only through exceptions or side effects.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler
{
    public interface IHttpOperationValidationHandler
    {
        Task ValidateResponseAsync(HttpResponseMessage response, CancellationToken ct = default);
    }
}
