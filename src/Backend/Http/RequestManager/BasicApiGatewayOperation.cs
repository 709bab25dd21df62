/*
 * An API gateway operation whose only result is success: it yields true for a 2xx response and
 * false for a null or non-success one, without reading the body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager
{
	
	public class BasicApiGatewayOperation : BaseApiGatewayOperation<bool>
	{
		public BasicApiGatewayOperation(HttpMethod method, string endpointPath,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default) : base(
			method, endpointPath, completionOption, retryPolicy, cancellationToken)
		{
		}

		protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
		{
			if (response == null || !response.IsSuccessStatusCode)
				return Task.FromResult(false);
			return Task.FromResult(true);
		}
	}
}
