/*
 * Sends one prepared HttpRequestMessage on a given HttpClient. If a token container is set, it
 * first attaches a freshly fetched access token, and it logs the raw request when configured to.
 * It sends with the stored completion option and token, then disposes the request message whether
 * the send succeeds or fails. Finally it hands the response to an optional delegate before
 * returning it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.RequestManager
{
	public class HttpRequestOperation : IHttpRequestOperation, IRequestOperation
	{
		public HttpRequestOperation(HttpRequestMessage requestMessage,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			CancellationToken cancellationToken = default)
		{
			this.RequestMessage = requestMessage;
			this.completionOption = completionOption;
			this.CancellationToken = cancellationToken;
		}

		protected HttpCompletionOption CompletionOption => this.completionOption;

		public IOAuthTokenContainer TokenContainer { get; set; }

		public CancellationToken CancellationToken { get; }

		public HttpRequestMessage RequestMessage { get; }

		public bool IsCancelled => this.CancellationToken.IsCancellationRequested;

		public Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

		/// <summary>
		/// The request message is disposed after the first send, so the same instance cannot be
		/// sent again; retries need a new operation.
		/// </summary>
		public virtual async Task<HttpResponseMessage> SendAsync(HttpClient httpClient)
		{
			try
			{
				if (this.TokenContainer != null)
				{
					// The token is fetched at send time rather than when the operation is queued.
					this.RequestMessage.SetJwtToken(await this.TokenContainer.GetAccessTokenAsync());
				}
				if (AppConfig.LogHttpRequests)
				{
					HttpUtils.LogAsRawString(this.RequestMessage);
				}
				HttpResponseMessage response = await httpClient.SendAsync(this.RequestMessage, this.completionOption, this.CancellationToken);
				if (this.RequestMessage != null)
				{
					this.RequestMessage.Dispose();
				}
				if (this.ResponseDelegate != null)
				{
					await this.ResponseDelegate(response);
				}
				return response;
			}
			catch
			{
				if (this.RequestMessage != null)
				{
					this.RequestMessage.Dispose();
				}
				throw;
			}
		}

		/// <summary>
		/// A null action returns false without touching the headers.
		/// </summary>
		public bool TryAddHeader(Func<HttpRequestHeaders, bool> addAction)
		{
			return addAction != null && addAction(this.RequestMessage.Headers);
		}

		public string GetRequestId()
		{
			return string.Format("{0} {1}", this.RequestMessage.Method, this.RequestMessage.RequestUri);
		}

		private readonly HttpCompletionOption completionOption;
	}
}
