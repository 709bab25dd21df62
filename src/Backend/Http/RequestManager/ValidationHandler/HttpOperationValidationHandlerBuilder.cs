/*
 * Collects status validators and builds a validation handler for a given status code. The list
 * starts with a BasicResponseValidator, and the auth and gateway helpers add their validators.
 * WithCustomization swaps one validator type for a wrapped version, and Build filters and orders
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler {
    public class HttpOperationValidationHandlerBuilder {
        private readonly List<IHttpStatusValidator> validators;
        private          bool                       validateOnSuccess;

        public HttpOperationValidationHandlerBuilder() {
            validators        = new List<IHttpStatusValidator>() { new BasicResponseValidator() };
            validateOnSuccess = false;
        }

        public HttpOperationValidationHandlerBuilder With(IHttpStatusValidator validator) {
            validators.Add(validator);
            return this;
        }

        public HttpOperationValidationHandlerBuilder WithAuthValidators() {
            return this.With(new UnauthorizedStatusValidator()).With(new BadRequestUnauthorizedStatusValidator());
        }

        public HttpOperationValidationHandlerBuilder WithApiGatewayValidator() {
            return this.With(new ValidationErrorStatusValidator());
        }

        public HttpOperationValidationHandlerBuilder WithValidationOnSuccess() {
            validateOnSuccess = true;
            return this;
        }

        public HttpOperationValidationHandlerBuilder WithCustomization<T>(
            Func<T, HttpResponseMessage, CancellationToken, Task> customFnc)
            where T : IHttpStatusValidator {
            // Only the first validator of type T is replaced, and the wrapper keeps its status and
            // order. When no validator of that type exists, the call does nothing.
            var toReplace = validators.OfType<T>().FirstOrDefault();
            if (toReplace == null) {
                return this;
            }

            validators.Remove(toReplace);
            validators.Add(new CustomStatusValidator<T>(toReplace, customFnc));
            return this;
        }

        public IHttpOperationValidationHandler Build(HttpStatusCode code) {
            // For 401, Build keeps the validators with no status or status 401, sorted by Order,
            // so UnauthorizedStatusValidator (0) runs before BasicResponseValidator (100). For 200
            // without WithValidationOnSuccess, the handler gets an empty list and checks nothing.
            if (validateOnSuccess || code != HttpStatusCode.OK) {
                return new BasicApiGatewayOperationValidationHandler(validators
                    .Where(v => v.Status == null || v.Status == code)
                    .OrderBy(v => v.Order)
                    .ToList());
            }

            return new BasicApiGatewayOperationValidationHandler(new List<IHttpStatusValidator>());
        }
    }
}
