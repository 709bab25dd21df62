using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Utils
{
	/// <summary>
	/// Tracks per-key freshness for cached data and refreshes it through an API call. Concurrent
	/// refreshes of the same key share one running task.
	/// </summary>
	public class CacheSync<TKey, TResult>
	{
		private readonly Func<TKey, CancellationToken, Task<TResult>> fromApiAsync; // this method is called if data is not fresh
		private readonly Func<TKey, TResult> fromCache; // this method is called to get result
		private readonly TimeSpan interval;

		private static DateTime Now => DateTime.UtcNow; // used to allow us to be independent on system clock settings
		private static readonly DateTime Invalid = DateTime.MinValue; // timestamp value that is far in the past, to guarantee 'expired' state
		private readonly object sync = new object();
		private readonly Dictionary<TKey, DateTime> timeStamps = new Dictionary<TKey, DateTime>(); // this tells us last update time
		private readonly Dictionary<TKey, Task<TResult>> runningTasks = new Dictionary<TKey, Task<TResult>>();

		public CacheSync(Func<TKey, TResult> fromCache, Func<TKey, CancellationToken, Task<TResult>> fromApiAsync, TimeSpan interval)
		{
			this.fromCache = fromCache;
			this.fromApiAsync = fromApiAsync;
			this.interval = interval;
		}

		public DateTime InvalidTimestamp => Invalid;

		/// <summary>
		/// Get cached value. Run backround task to refresh cache if needed.
		/// </summary>
		/// <param name="key">Unique request key.</param>
		/// <returns>Cached value.</returns>
		public TResult Get(TKey key)
		{
			// Stale data is returned immediately while the refresh runs in the background, so the
			// caller sees new values only on a later call.
			if (IsExpired(key))
			{
				RunTask(key).AsyncCall();
			}

			return fromCache(key);
		}

		/// <summary>
		/// Get cached value. Waits until cache is refreshed if needed.
		/// Operation can't be cancelled if cache is expired and refreshed (app developer must assume that values got changed).
		/// </summary>
		/// <param name="key">Unique request key.</param>
		/// <param name="token">Cancellation token.</param>
		/// <returns>Cached value.</returns>
		public async Task<TResult> GetFreshAsync(TKey key, CancellationToken token)
		{
			if (IsExpired(key))
			{
				// A concurrent caller joins the refresh that is already running and gets that
				// task's result, not the cache value.
				return await RunTask(key);
			}

			return fromCache(key);
		}

		/// <summary>
		/// Sets timestamp for specific key.
		/// </summary>
		/// <param name="key">The key of the data.</param>
		public void SetFresh(TKey key)
		{
			lock (sync)
			{
				timeStamps[key] = Now;
			}
		}

		/// <summary>
		/// Sets timeout for specific key.
		/// </summary>
		/// <param name="key">The key of the data.</param>
		public void SetExpired(TKey key)
		{
			lock (sync)
			{
				timeStamps.Remove(key);
			}
		}

		/// <summary>
		/// Sets absolute expiration time for specific key.
		/// </summary>
		/// <param name="key">The key of the data.</param>
		/// <param name="time">Last update time.</param>
		public void SetExpiration(TKey key, DateTime time)
		{
			lock (sync)
			{
				// The stored timestamp is moved back by the interval so that GetExpiration returns
				// exactly the given time, e.g. for an interval of 5 min and a time of 12:00, 11:55
				// is stored.
				timeStamps[key] = time == Invalid ? Invalid : time - interval;
			}
		}

		/// <summary>
		/// Gets the expiration time.
		/// </summary>
		/// <returns>The expiration absolute time.</returns>
		/// <param name="key">The key of the data.</param>
		public DateTime GetExpiration(TKey key)
		{
			lock (sync)
			{
				if (timeStamps.ContainsKey(key))
				{
					return timeStamps[key] + interval;
				}

				// For a key that was never refreshed this returns DateTime.MinValue, not MinValue
				// plus the interval.
				return Invalid;
			}
		}

		/// <summary>
		/// Sets expired for all cached entities.
		/// </summary>
		public void SetExpiredAll()
		{
			lock (sync)
			{
				timeStamps.Clear();
			}
		}

		/// <summary>
		/// Determines whether this cache is expired.
		/// </summary>
		/// <returns><c>true</c> if this cache is expired; otherwise, <c>false</c>.</returns>
		/// <param name="key">The key of the data.</param>
		public bool IsExpired(TKey key)
		{
			lock (sync)
			{
				// A missing key counts as last updated at MinValue, so it is always expired for
				// any realistic interval.
				var lastUpdate = timeStamps.GetValueOrDefault(key, Invalid);
				var timePassed = Now - lastUpdate;
				return timePassed > interval;
			}
		}

		private Task<TResult> RunTask(TKey key)
		{
			// The check and the store use two separate locks, so two callers racing here can both
			// start a fetch; the later task then replaces the earlier one in the map.
			lock (sync)
			{
				var runningTask = runningTasks.GetValueOrDefault(key); // maybe task is already runnuning
				if (runningTask != null)
				{
					return runningTask;
				}
			}

			var task = fromApiAsync(key, CancellationToken.None);

			lock (sync)
			{
				runningTasks[key] = task;
			}

			// Bookkeeping runs after the task completes on any path, including failure and
			// cancellation.
			task.ContinueWith(t => TaskFinished(key, t));
			return task;
		}

		private void TaskFinished(TKey key, Task<TResult> task)
		{
			lock (sync)
			{
				runningTasks.Remove(key);
				if (TaskHasError(task)) return;
				// Called while sync is already held, which works because Monitor locks can be
				// re-entered by the same thread.
				SetFresh(key);
			}
		}

		private static bool TaskHasError(Task<TResult> task)
		{
			if (task.IsCanceled) return true;
			if (task.IsFaulted) return true;
			// A default result such as null or 0 counts as a failure, so the key stays expired and
			// is fetched again on the next call.
			if (EqualityComparer<TResult>.Default.Equals(task.Result, default(TResult))) return true;
			return false;
		}
	}
}
