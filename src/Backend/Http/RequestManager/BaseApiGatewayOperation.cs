/*
 * Base for HTTP operations against the API gateway: it sets the base URL to
 * AppConfig.ApiGatewayUrl, passes the method, path, completion option, retry policy and token
 * through, and registers the gateway validator.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.RequestManager
{
	public abstract class BaseApiGatewayOperation<T> : BaseHttpApiOperation<T>
	{
		protected BaseApiGatewayOperation(HttpMethod method,
			string endpointPath,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = null,
			CancellationToken cancellationToken = default)
			: base(method, AppConfig.ApiGatewayUrl, endpointPath, completionOption, retryPolicy, cancellationToken)
		{
			ValidationHandlerBuilder.WithApiGatewayValidator();
		}
	}
}
