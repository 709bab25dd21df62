using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
	public class TimeoutHandler : DelegatingHandler
	{
		/// <summary>
		/// Static and writable, so a change affects every handler later built through the
		/// one-argument constructor.
		/// </summary>
		public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

		public TimeSpan RequestTimeout { get; }

		public TimeoutHandler(HttpMessageHandler inner) : this(inner, DefaultTimeout) { }

		/// <summary>
		/// Creates a handler with the specified default timeout applied to requests.
		/// </summary>
		/// <param name="inner">The inner handler.</param>
		/// <param name="timeout">The <see cref="TimeSpan"/> used as default if the timeout is not configured in the request.</param>
		public TimeoutHandler(HttpMessageHandler inner, TimeSpan timeout) : base(inner)
		{
			RequestTimeout = timeout;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			using (var cts = GetCancellationTokenSource(request, cancellationToken))
			{
				try
				{
					// Falls back to the caller's token when no timeout source was created for an
					// infinite timeout.
					return await base.SendAsync(request, cts?.Token ?? cancellationToken);
				}
				catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
				{
					throw new TimeoutException();
				}
			}
		}

		/// <summary>
		/// Get timeout from request, or configured timeout, and attaches it to the cancellationToken.
		/// </summary>
		private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// A per-request timeout takes priority over the handler-wide RequestTimeout.
			var timeout = request.GetTimeout() ?? RequestTimeout;
			if (timeout == Timeout.InfiniteTimeSpan)
			{
				// No need to create a CTS if there's no timeout
				return null;
			}

			// Linked so that both caller cancellation and the timeout cancel the send.
			var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			cts.CancelAfter(timeout);

			return cts;
		}
	}
}
