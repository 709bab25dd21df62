/*
 * A shared base for status validators. Status picks the response code a validator applies to, with
 * null meaning every code, and Order sets its place when the builder sorts them.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public abstract class BaseStatusValidator : IHttpStatusValidator {
        public BaseStatusValidator(HttpStatusCode? status, int order) {
            Status = status;
            Order  = order;
        }

        public HttpStatusCode? Status { get; }

        public int Order { get; }

        public abstract Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default);

        /// <summary>
        /// Produces "METHOD uri" for log text, with blanks when the response or request is null.
        /// </summary>
        protected static string GetRequestId(HttpResponseMessage response) {
            return $"{response?.RequestMessage?.Method} {response?.RequestMessage?.RequestUri}";
        }
    }
}
