/*
 * Stands in for a validator of type T, copying its status and order so the builder filters and
 * sorts it the same way. Validation is done by the supplied function, which receives the original
 * validator and may call or skip it.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public class CustomStatusValidator<T> : BaseStatusValidator where T : IHttpStatusValidator {
        private readonly T innerValidator;
        private readonly Func<T, HttpResponseMessage, CancellationToken, Task> customExecutionFnc;

        public CustomStatusValidator(T inner, Func<T, HttpResponseMessage, CancellationToken, Task> customExecutionFnc) : base(
            inner.Status, inner.Order) {
            innerValidator           = inner;
            this.customExecutionFnc = customExecutionFnc;
        }

        public override Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default) {
            return customExecutionFnc(innerValidator, response, ct);
        }
    }
}
