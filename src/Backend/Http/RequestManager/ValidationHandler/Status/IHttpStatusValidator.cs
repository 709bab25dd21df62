/*
 * A response validator tied to an optional HTTP status code, with an Order value for sequencing it
 * among several validators, and run through InvokeValidationAsync.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status
{
    public interface IHttpStatusValidator
    {
        HttpStatusCode? Status { get; }

        int Order { get; }

        Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default);
    }
}
