/*
 * Wraps a single named string field in a multipart form-data body and builds fresh content on each
 * CreateHttpContent call.
 */
using System;
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup {
    public class MultipartFormDataContentSetup : IApiGatewayOperationContentSetup {
        private readonly string name;
        private readonly string stringContent;
        private readonly Func<string, string> onCreationContentAction;

        public MultipartFormDataContentSetup(string name, string stringContent, Func<string, string> onCreationContentAction = null) {
            this.name = name;
            this.stringContent = stringContent;
            this.onCreationContentAction = onCreationContentAction;
        }

        public HttpContent CreateHttpContent() {
            // The optional callback transforms the string when content is created. If the callback
            // is absent or returns null, the original string is used, so a callback returning null
            // leaves the body unchanged.
            var content = new StringContent(onCreationContentAction?.Invoke(stringContent) ?? stringContent);
            var result = new MultipartFormDataContent();
            result.Add(content, name);
            return result;
        }
    }
}
