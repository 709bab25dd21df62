/*
 * Runs a fixed list of status validators against one response, awaiting each before the next.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler {
    public class BasicApiGatewayOperationValidationHandler : IHttpOperationValidationHandler {
        private readonly List<IHttpStatusValidator> validators;

        public BasicApiGatewayOperationValidationHandler(List<IHttpStatusValidator> validators) {
            this.validators = validators;
        }

        /// <summary>
        /// Cancellation is checked before the first validator and after each one. A validator that
        /// throws stops the rest, and an empty list only checks the token.
        /// </summary>
        public async Task ValidateResponseAsync(HttpResponseMessage response, CancellationToken ct = default) {
            ct.ThrowIfCancellationRequested();

            foreach (var validator in validators) {
                await validator.InvokeValidationAsync(response, ct);
                ct.ThrowIfCancellationRequested();
            }
        }
    }
}
