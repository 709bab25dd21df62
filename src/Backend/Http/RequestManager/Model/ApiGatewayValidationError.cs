/*
 * An immutable code and message pair for a gateway validation failure. Both default to null, and
 * ToString prints them as "Code: ..., Message: ...".
 */
namespace Sydenor.Backend.Http.RequestManager.Model {
    public class ApiGatewayValidationError {
        public ApiGatewayValidationError(string code = null, string message = null) {
            Code    = code;
            Message = message;
        }

        public string Code { get; }

        public string Message { get; }

        public override string ToString() {
            return $"Code: {Code}, Message: {Message}";
        }
    }
}
