/*
 * Builds request bodies from a stored string: each CreateHttpContent call returns a new
 * StringContent with the encoding and media type given at construction, so one setup can serve
 * repeated sends.
 */
using System.Net.Http;
using System.Text;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup {
    public class ApiGatewayOperationStringContentSetup : IApiGatewayOperationContentSetup {
        private string stringContent;
        private Encoding encoding;
        private string mediaType;

        public ApiGatewayOperationStringContentSetup(string stringContent, Encoding encoding, string mediaType) {
            this.stringContent = stringContent;
            this.encoding = encoding;
            this.mediaType = mediaType;
        }

        public HttpContent CreateHttpContent() {
            return new StringContent(stringContent, encoding, mediaType);
        }
    }
}
