/*
 * Base for GET operations aimed at a full URI rather than a gateway path, with the same
 * completion, retry and cancellation options. Its constructor registers no validators.
 */
using System;
using System.Net.Http;
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
	public abstract class BaseCdnOperation<T> : BaseHttpApiOperation<T>
	{
		protected BaseCdnOperation(Uri uri,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = null,
			CancellationToken cancellationToken = default)
			: base(HttpMethod.Get, uri, completionOption, retryPolicy, cancellationToken)
		{
		}
	}
}
