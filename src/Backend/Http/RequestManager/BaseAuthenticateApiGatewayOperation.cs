/*
 * Gateway operation that carries an OAuth token and extra request headers. SetAuthToken stores the
 * token, and CreateOperation copies it onto each request operation it builds and applies the
 * queued header actions, so the token and headers must be set before the operation is created.
 * SendAsync queues itself on the request manager. If the grant is rejected, it invalidates the
 * grant token and tries exactly once more.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.RequestManager
{
	public class BaseAuthApiGatewayOperation<T> : BaseApiGatewayOperation<T>, IAuthApiGatewayOperation
	{
		private IOAuthTokenContainer oAuthTokenContainer;
		protected BaseAuthApiGatewayOperation(HttpMethod method,
			string endpointPath,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = null,
			CancellationToken cancellationToken = default)
			: base(method, endpointPath, completionOption, retryPolicy, cancellationToken)
		{
			// Adds the auth validators on top of the gateway validator that the base constructor
			// registers.
			ValidationHandlerBuilder.WithAuthValidators();
		}
		protected BaseAuthApiGatewayOperation(HttpMethod method,
			string endpointPath,
			CancellationToken cancellationToken)
			: this(method, endpointPath, HttpCompletionOption.ResponseContentRead, null, cancellationToken)
		{
		}

		public void SetAuthToken(IOAuthTokenContainer token)
		{
			oAuthTokenContainer = token;
		}

		public override IHttpRequestOperation CreateOperation()
		{
			var result = base.CreateOperation();

			result.TokenContainer = oAuthTokenContainer;
			AddAllHeaders(result);

			return result;
		}

		public override async Task<T> SendAsync(HttpRequestManager requestManager, QueueId queueId)
		{
			try
			{
				return await SendAsync(() => requestManager.AddOperation(this, queueId));
			}
			catch (OAuth2InvalidGrantException)
			{
				// Without a token there is nothing to invalidate, so the exception propagates
				// unchanged.
				if (oAuthTokenContainer == null)
				{
					throw;
				}

				oAuthTokenContainer.InvalidateGrantToken();

				// A second invalid-grant failure is not caught here and reaches the caller.
				return await SendAsync(() => requestManager.AddOperation(this, queueId));
			}
		}

		public IHttpRequestOperation GetAuthHttpOperation(IOAuthTokenContainer token)
		{
			SetAuthToken(token);

			return CreateOperation();
		}
		
		public void SetLangHeader(string lang)
		{
			// TryParseAdd returns false without adding anything when lang is not a valid value,
			// instead of throwing. Each call queues one more entry.
			headersAddActions.Add(h => h.AcceptLanguage.TryParseAdd(lang));
		}
	}
}
