/*
 * Describes a GET request to the localization-resources endpoint. The response is read to
 * completion, expected as JSON, and parsed as a list of translation files with their locales. The
 * request times out after ten seconds and accepts an optional cancellation token.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using System;

namespace Sydenor.Translation
{
    public class TranslationsGatewayApiOperation : BaseApiGatewayOperation<List<LocalazyTranslationData>>
    {
        private const string TranslationsUriPath = "/localization-resources";

        public TranslationsGatewayApiOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get,
            TranslationsUriPath,
            HttpCompletionOption.ResponseContentRead, null,
            cancellationToken)
        {
            Timeout = TimeSpan.FromSeconds(10);
            AcceptJsonAsResponse = true;
        }
    }
}
