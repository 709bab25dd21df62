/*
 * Calls a download attempt callback repeatedly until it returns a non-transient DownloaderResult
 * or the retries run out, waiting between attempts for a delay from a pluggable generator. The
 * attempt counter lives on the instance and is reset to zero when SendRequest finishes, so one
 * call should finish before the next starts on the same instance. A failure while waiting ends the
 * loop with a cancelled result instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.RequestManager
{
	public class DownloaderRetryPolicy
	{
		/// <summary>
		/// Doubles the wait per attempt: attempt 1 waits 1 s, attempt 2 waits 2 s and attempt 3
		/// waits 4 s. Attempt 0 or below waits nothing.
		/// </summary>
		public static readonly Func<int, TimeSpan> ExpDelayGenerator = attempt => 
				attempt < 1 ? 
					TimeSpan.Zero : 
					TimeSpan.FromSeconds(1 << (attempt - 1));

		/// <summary>
		/// Waits as many seconds as the attempt number, so attempt 3 waits 3 s. Negative attempts
		/// wait nothing.
		/// </summary>
		public static readonly Func<int, TimeSpan> LinearDelayGenerator = attempt =>
			attempt < 0 ?
				TimeSpan.Zero :
				TimeSpan.FromSeconds(attempt);

		private static readonly ILogger Log = SydenorLogger.GetLogger();
		/// <summary>
		/// Counts the attempts already made in the running SendRequest. It is also the attempt
		/// number passed to the handler and to the delay generator.
		/// </summary>
		private int FiredAttempts { get; set; }
		private int RetryCount { get; }
		private Func<int, TimeSpan> DelayGenerator { get; }

		private static bool Debug => Log.IsDebugEnabled;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="retryCount">Number of retry attempts fired after the first one</param>
		/// <param name="delayGenerator">Generate delay timeout before next attempt</param>
		public DownloaderRetryPolicy(int retryCount, Func<int, TimeSpan> delayGenerator)
		{
			// retryCount counts only the extra attempts, so 1 allows two calls at most.
			if (retryCount < 1)
			{
				throw new ArgumentException($"Retry count must be bigger then zero - passe value [{retryCount}]", nameof(retryCount));
			}
			
			RetryCount = retryCount;
			DelayGenerator = delayGenerator ?? throw new ArgumentNullException(nameof(delayGenerator));
		}
		
		/// <summary>
		/// Defines rule how to determine if result should be retried
		/// </summary>
		/// <param name="result">Result after attempt</param> 
		/// <returns>True if attempt is transient and should be retried false otherwise</returns>
		private static bool IsTransient(DownloaderResult result)
		{
			switch (result.Status)
			{
				case DownloaderResultStatus.NetworkIOError: return true;
				// An HTTP error that has a code is transient only for the listed statuses. Any
				// other code reaches the break and is treated as final.
				case DownloaderResultStatus.HttpError when result.ErrorCode.HasValue:
					switch (result.ErrorCode.Value)
					{
						case System.Net.HttpStatusCode.BadRequest:
						case System.Net.HttpStatusCode.InternalServerError:
						case System.Net.HttpStatusCode.BadGateway:
						case System.Net.HttpStatusCode.ServiceUnavailable:
						case System.Net.HttpStatusCode.GatewayTimeout:
						case System.Net.HttpStatusCode.RequestTimeout:
						case System.Net.HttpStatusCode.Conflict:
						case System.Net.HttpStatusCode.Gone: return true;
					}
					break;
				// An HTTP error without a status code is always retried.
				case DownloaderResultStatus.HttpError:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Send request according to policy settings
		/// </summary>
		/// <param name="requestHandler">handler that fires a single attempt</param> 
		/// <returns>Result of the last attempt</returns>
		public async Task<DownloaderResult> SendRequest(Func<int, CancellationToken, Task<DownloaderResult>> requestHandler, CancellationToken token)
		{
			DownloaderResult lastResult = null;
			
			// Makes at most RetryCount + 1 attempts: with RetryCount 2 the handler sees attempt
			// numbers 0, 1 and 2.
			while (FiredAttempts <= RetryCount)
			{
				if (FiredAttempts > 0)
				{
					try
					{
						// There is no wait before the first attempt. Before attempt n the delay is
						// DelayGenerator(n).
						await WaitForRetry(FiredAttempts, token);
					}
					catch (Exception ex)
					{
						Log.Info(ex, $"Request cancelled when waiting for next attempt under retry policy control. Fired Attempts - [{FiredAttempts}]");
						lastResult = DownloaderResult.CreateCancelled();
						// Any failure while waiting, such as a cancelled token, replaces the last
						// result with a cancelled one and stops retrying.
						break;
					}
				}

				lastResult = await requestHandler.Invoke(FiredAttempts, token);

				if (!IsTransient(lastResult))
				{
					if (Debug)
					{
						Log.Debug($"Request end with result that is not transient -> skipping retry attempts. Fired Attempts - [{FiredAttempts}]");
					}

					break;
				}

				Log.Info($"Request end with result transient -> will retry after delay based on retry policy. Fired Attempts - [{FiredAttempts}]");

				FiredAttempts++;
			}

			// After the attempts run out, lastResult is still transient and is returned as is.
			if (IsTransient(lastResult))
			{
				Log.Info($"Request failed after {FiredAttempts} attempts");
			}

			// Reset so the next SendRequest on this instance starts again from attempt 0.
			FiredAttempts = 0;
			return lastResult ?? DownloaderResult.CreateCancelled();
		}

		private async Task WaitForRetry(int attempt, CancellationToken token)
		{
			var delay = DelayGenerator(attempt);
			if (delay != TimeSpan.Zero)
			{
				await Task.Delay(delay, token);
			}
		}
	}
}
