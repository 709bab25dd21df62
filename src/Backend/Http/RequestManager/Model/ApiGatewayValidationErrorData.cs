/*
 * A data contract for a validation error body, mapping JSON "code" to Code and "description" to
 * Message.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Http.RequestManager.Model {
    [DataContract]
    public class ApiGatewayValidationErrorData {
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "description")]
        public string Message { get; set; }
    }
}
