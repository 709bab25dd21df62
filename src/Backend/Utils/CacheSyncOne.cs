/*
 * Adapts the keyed CacheSync to a single cached value: every call is forwarded with one constant
 * key, so expiry, the freshness timestamp and any in-flight refresh task all belong to that one
 * entry.
 */
using System;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
	public class CacheSyncOne<TResult>
	{
		private const bool Key = true;
		private readonly CacheSync<bool, TResult> cacheSync;

		public CacheSyncOne(Func<TResult> fromCache, Func<Task<TResult>> fromApiAsync, TimeSpan interval)
		{
			// The wrappers ignore the key and the token, so a refresh cannot observe cancellation.
			cacheSync = new CacheSync<bool, TResult>(k => fromCache(), (k, t) => fromApiAsync(), interval);
		}

		public DateTime InvalidTimestamp => cacheSync.InvalidTimestamp;

		public TResult Get()
		{
			return cacheSync.Get(Key);
		}

		public Task<TResult> GetFreshAsync()
		{
			return cacheSync.GetFreshAsync(Key, System.Threading.CancellationToken.None);
		}

		public void SetFresh()
		{
			cacheSync.SetFresh(Key);
		}

		public void SetExpired()
		{
			cacheSync.SetExpired(Key);
		}

		public DateTime GetExpiration()
		{
			return cacheSync.GetExpiration(Key);
		}

		public void SetExpiration(DateTime time)
		{
			cacheSync.SetExpiration(Key, time);
		}

		public bool IsExpired()
		{
			return cacheSync.IsExpired(Key);
		}
	}
}
