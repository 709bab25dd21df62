/*
 * Wraps an HTTP send in a retry loop. The nested Builder collects the attempt count, a delay
 * generator and the statuses treated as transient, and Build turns them into a policy with fixed
 * settings. Every SendRequest overload ends in the function-based one, which returns at once on a
 * non-transient response and otherwise disposes the response, waits and calls again. Exceptions
 * from the operation, and cancellation, are logged and rethrown without a retry. When the attempts
 * run out, the last transient response is returned to the caller undisposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Api.OAuth2;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http
{
	public class RetryHttpRequestAsyncPolicy : IRetryHttpRequestAsyncPolicy
	{
		public class Builder
		{
			/// <summary>
			/// Here retryCount is the total number of attempts, so the default of 1 means no retry
			/// at all.
			/// </summary>
			private int retryCount = 1;

			private Func<int, TimeSpan> delayGenerator = _ => TimeSpan.FromSeconds(0);

			/// <summary>
			/// Statuses of 500 and above are transient anyway. This list adds the client errors
			/// that are also retried.
			/// </summary>
			private readonly List<HttpStatusCode> transientHttpStatuses = new List<HttpStatusCode>
			{
				HttpStatusCode.BadRequest,
				HttpStatusCode.RequestTimeout,
				HttpStatusCode.Conflict,
				HttpStatusCode.Gone
			};

			/// <summary>
			/// Use constant retry delay
			/// </summary>
			public Builder WithConstDelay(int retryCount, int delayInSeconds = 1)
			{
				this.retryCount = retryCount;
				delayGenerator = i => TimeSpan.FromSeconds(delayInSeconds);

				return this;
			}
			/// <summary>
			/// Use exponential retry delay
			/// </summary>
			public Builder WithExponentialDelay(int retryCount, int delayInSeconds)
			{
				this.retryCount = retryCount;
				// Raises delayInSeconds to the power of the attempt number: with 2 the waits after
				// attempts 1, 2 and 3 are 2, 4 and 8 s. A base of 1 gives a constant 1 s.
				delayGenerator = retryAttempt => TimeSpan.FromSeconds(Math.Pow(delayInSeconds, retryAttempt));

				return this;
			}
			/// <summary>
			/// Use linear retry delay
			/// </summary>
			public Builder WithLinearDelay(int retryCount, int delayInSeconds)
			{
				this.retryCount = retryCount;
				// Grows by delayInSeconds per attempt: with 3 the waits are 3, 6 and 9 s.
				delayGenerator = retryAttempt => TimeSpan.FromSeconds(delayInSeconds * retryAttempt);

				return this;
			}
			/// <summary>
			/// Allow custom delay generator
			/// </summary>
			public Builder WithCustomDelayGenerator(int retryCount, Func<int, TimeSpan> getDelay)
			{
				this.retryCount = retryCount;
				delayGenerator = getDelay ?? throw new ArgumentNullException(nameof(getDelay));

				return this;
			}
			/// <summary>
			/// Put transient result to 400 BadRequest/408 RequestTimeout/409 Conflict/410 Gone by default.
			/// </summary>
			public Builder WithCustomTransientHttpStatus(HttpStatusCode transientStatus)
			{
				// Adds to the default statuses rather than replacing them. A duplicate has no
				// effect, since the lookup uses Contains.
				transientHttpStatuses.Add(transientStatus);
				return this;
			}

			/// <summary>
			/// Create instance of configured retry policy
			/// </summary>
			public RetryHttpRequestAsyncPolicy Build()
			{
				// ToArray copies the list, so later builder changes don't reach the built policy.
				// A retryCount of zero or less throws in the constructor.
				return new RetryHttpRequestAsyncPolicy(retryCount, delayGenerator, transientHttpStatuses.ToArray());
			}
		}

		private static readonly ILogger Log = SydenorLogger.GetLogger();
		private static bool Debug => Log.IsDebugEnabled;

		private readonly int retryCount;
		private readonly HttpStatusCode[] transientHttpStatuses;
		private readonly Func<int, TimeSpan> delayGenerator;

		private RetryHttpRequestAsyncPolicy(int retryCount, Func<int, TimeSpan> getDelay, HttpStatusCode[] transientHttpStatuses)
		{
			if (retryCount <= 0)
			{
				throw new ArgumentException("The retryCount must be greater than 0.");
			}

			this.retryCount = retryCount;
			delayGenerator = getDelay ?? throw new ArgumentNullException(nameof(getDelay));
			this.transientHttpStatuses = transientHttpStatuses;
		}

		/// <summary>
		/// Send request that wrapped in custom OAuth2Client with RetryPolicy.
		/// </summary>
		public async Task<HttpResponseMessage> SendRequest(OAuth2Client client, HttpRequestMessage request, CancellationToken ct)
		{
			return await SendRequest(new OAuth2ClientHttpRequestRetryWrapper(client, request), ct);
		}
		/// <summary>
		/// Send request that wrapped in custom HttpClient with RetryPolicy.
		/// </summary>
		public async Task<HttpResponseMessage> SendRequest(HttpClient client, HttpRequestMessage request, CancellationToken token)
		{
			return await SendRequest(new HttpRequestRetryWrapper(client, request, HttpCompletionOption.ResponseContentRead), token);
		}

		/// <summary>
		/// Send request that wrapped in custom HttpRequestRetryWrapper with RetryPolicy.
		/// </summary>
		public async Task<HttpResponseMessage> SendRequest(IHttpRequestRetryWrapper requestWrapper, CancellationToken token)
		{
			return await SendRequest(requestWrapper.CallAsync, token);
		}

		/// <summary>
		/// One attempt means no retry, so a policy only changes behaviour when retryCount exceeds
		/// 1.
		/// </summary>
		public bool IsNeed => retryCount > 1;

		/// <summary>
		/// Send request provided as function with RetryPolicy.
		/// </summary>
		public async Task<HttpResponseMessage> SendRequest(Func<CancellationToken, Task<HttpResponseMessage>> operation, CancellationToken token)
		{
			var attempts = 0;
			HttpResponseMessage result;
			while (true)
			{
				try
				{
					attempts++;
					result = await operation(token);
				}
				catch (OperationCanceledException)
				{
					Log.Info($"Request cancelled by token. Fired Attempts - [{attempts}]");
					throw;
				}
				catch (Exception ex)
				{
					Log.Info(ex, $"Request cancelled when unexpected exception occured. Fired Attempts - [{attempts}]");
					throw;
				}


				if (!IsTransient(result))
				{
					if (Debug)
					{
						Log.Debug($"Request end with result that is not transient -> skipping retry attempts. Fired Attempts - [{attempts}]");
					}

					break;
				}

				// attempts counts the calls made so far, so with retryCount 3 the loop stops after
				// the third transient response and returns it.
				if (attempts == retryCount)
				{
					break;
				}

				try
				{
					// The transient response is disposed before the wait because the next
					// attempt's response replaces it.
					result?.Dispose();
					await WaitForRetry(attempts, token);
				}
				catch (OperationCanceledException)
				{
					Log.Info($"Request cancelled by token. Fired Attempts - [{attempts}]");
					throw;
				}
			}

			return result;
		}

		private bool IsTransient(HttpResponseMessage response)
		{
			// Any 5xx status counts as transient, as does any listed status: 503 always, 404 only
			// if added through the builder.
			return (int)response.StatusCode >= 500 || transientHttpStatuses.Contains(response.StatusCode);
		}

		private async Task WaitForRetry(int attempt, CancellationToken token)
		{
			var delay = delayGenerator(attempt);
			if (delay != TimeSpan.Zero)
			{
				await Task.Delay(delay, token);
			}
		}
	}
}
