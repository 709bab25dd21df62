/*
 * Serialises every read and change of a typed cache through one job queue, keyed by item id and
 * optionally persisted with metadata on disk. Public calls wrap a query or manipulation in a job,
 * enqueue it and loop in WaitToComplete, which starts or joins the shared resolverTask until that
 * job's common completion task finishes. Resolve drains the queue and changes cachedItems; each
 * job gets back the work Task for its item, which the caller then awaits outside the resolver.
 * Each id maps to the newest Task, and every Get or AddOrUpdate chains onto the previous one, so
 * work on one id runs in order. recoveryCache keeps the last resolved item per id, used by
 * GetInstantly and when a failed task must be restored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Utils.Threading;

namespace Sydenor.Backend.Cache
{
	internal class BasicCacheItemSyncResolver<T> : ICacheItemSyncResolver<T>
	{
		/// <summary>
		/// Joined with the cache folder under AppConfig.DataDir to give the path of the metadata
		/// store passed to metaDataProvider.Init.
		/// </summary>
		private const string MetaDataCacheFileName = "_cache.json";
		
		private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();
		
		private readonly ISydenorCacheItemProvider<T> itemProvider;
		
		private readonly ConcurrentQueue<BaseCacheResolve> jobQueue;
		
		private readonly ISydenorCacheMetaDataProvider metaDataProvider;
		
		private readonly ICancellationTokenProvider cancellationTokenProvider;
		
		private readonly ICurrentDateTimeProvider currentDateTimeProvider;
		
		/// <summary>
		/// Last successfully resolved, loaded or refreshed item per id. It is read without going
		/// through the queue and serves as a fallback when local-store loading fails.
		/// </summary>
		private readonly ISimpleTypedSydenorCache<ISydenorCacheItem<T>> recoveryCache;
		
		/// <summary>
		/// Id to newest item Task. It is changed only by the Process and Resolve methods that
		/// Resolve calls, and the tasks stored here may still be running.
		/// </summary>
		private readonly Dictionary<string, Task<ISydenorCacheItem<T>>> cachedItems;
		
		/// <summary>
		/// Wraps Resolve. WaitToComplete calls GetOrInvokeAsync on it to drive queue draining.
		/// </summary>
		private readonly OnlyOneTask<int> resolverTask;
		
		private readonly SydenorCacheSetup setup;

		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugCaching;

		public BasicCacheItemSyncResolver(
			SydenorCacheSetup cacheSetup,
			ISydenorCacheItemProvider<T> itemProvider,
			ISydenorCacheMetaDataProvider metaDataProvider,
			ICancellationTokenProvider cancellationTokenProvider,
			ICurrentDateTimeProvider currentDateTimeProvider)
		{
			this.itemProvider = itemProvider;
			this.metaDataProvider = metaDataProvider;
			// A null provider falls back to the instance registered with the Caliburn.Micro IoC
			// container.
			this.cancellationTokenProvider = cancellationTokenProvider ?? IoC.Get<ICancellationTokenProvider>();
			this.currentDateTimeProvider = currentDateTimeProvider;
			recoveryCache = SydenorCacheFactory.CreateSimpleTypedCache<ISydenorCacheItem<T>>();
			resolverTask = new OnlyOneTask<int>(Resolve);
			jobQueue = new ConcurrentQueue<BaseCacheResolve>();
			cachedItems = new Dictionary<string, Task<ISydenorCacheItem<T>>>();
			setup = cacheSetup;

			// Only a persisted cache restores earlier items. Otherwise cachedItems starts empty.
			if (setup.Persist)
			{
				var cachePath = Path.Combine(
					setup.CreateCachePathAbsolute(AppConfig.DataDir),
					MetaDataCacheFileName);
				
				var items = metaDataProvider.Init(cachePath);
				
				if (items != null && items.Count > 0)
				{
					InitCache(items);
				}
			}
		}

		public int Count => cachedItems.Count;

		public bool Contains(string id)
		{
			// Null and empty ids give false before reaching the dictionary, because
			// Dictionary.ContainsKey throws on a null key.
			return !string.IsNullOrEmpty(id) && cachedItems.ContainsKey(id);
		}

		/// <summary>
		/// Bypasses the queue and returns whatever the recovery cache last stored. The item may be
		/// stale, and pending jobs are not reflected.
		/// </summary>
		public ISydenorCacheItem<T> GetInstantly(string id)
		{
			return recoveryCache.Get(id);
		}

		public async Task<ISydenorCacheItem<T>> QueryAsync(
			CacheItemQuery query,
			CancellationToken ct = default)
		{
			if (Debug)
			{
				Log.Debug("Query item started {Query} | ThreadId: {ThreadId}", query, Thread.CurrentThread.ManagedThreadId);
			}
			
			var resolveJob = new CacheItemQueryResolve<T>(query, ct);
			// The awaited result is the item's work Task, not the item itself. The dictionary
			// change is done by then, but the loading or refreshing may still be running.
			var task = await AddToQueue(resolveJob).ConfigureAwait(false);
			
			if (Debug)
			{
				Log.Debug("Query item {Query} wait for work task | ThreadId: {ThreadID}", query, Thread.CurrentThread.ManagedThreadId);
			}
			
			return await task
				.ConfigureAwait(false);
		}

		public async Task ManipulateCacheAsync(CacheManipulation manipulation, CancellationToken ct = default)
		{
			if (Debug)
			{
				Log.Debug("Manipulation cache started {Manipulation} | ThreadId: {ThreadId}", manipulation, Thread.CurrentThread.ManagedThreadId);
			}
			
			var resolveJob = new ManipulationCacheResolve(manipulation, ct);
			var task = await AddToQueue(resolveJob).ConfigureAwait(false);
			
			if (Debug)
			{
				Log.Debug("Manipulation cache {Manipulation} wait for work task | ThreadId: {ThreadId}", manipulation, Thread.CurrentThread.ManagedThreadId);
			}
			
			await task
				.ConfigureAwait(false);
		}

		/// <summary>
		/// The item ids are expected to be unique, since a repeated id makes Dictionary.Add throw
		/// out of the constructor. Items that cannot be reloaded are left out, and their metadata
		/// is deleted by ReloadItem.
		/// </summary>
		private void InitCache(List<ISydenorCacheItem> items)
		{
			foreach (var item in items)
			{
				// Flagged items still load, but the first Get sees IsInvalidated through
				// ShouldBeRefreshed and refreshes them.
				if (setup.InvalidateDataOnStartUp)
				{
					item.IsInvalidated = true;
				}
				
				var resolvedTask = ReloadItem(item);

				if (resolvedTask != null)
				{
					cachedItems.Add(item.Id, resolvedTask);
				}
			}
		}

		/// <summary>
		/// Returns an already completed Task for a good item, or null when the file check fails or
		/// the provider loads nothing. Exceptions are logged and also give null, so one bad entry
		/// does not stop start-up.
		/// </summary>
		private Task<ISydenorCacheItem<T>> ReloadItem(ISydenorCacheItem itemDef)
		{
			try
			{
				ISydenorCacheItem<T> item = null;

				if (CheckResolvedFile(itemDef))
				{
					item = itemProvider.Load(itemDef);
				}

				if (item != null)
				{
					item.IsInvalidated = itemDef.IsInvalidated;
					recoveryCache.AddOrUpdate(itemDef.Id, item);
					return Task.FromResult(item);
				}

				if (Debug)
				{
					Log.Debug("Item with id: {Id} does not exist or is corrupted in local storage", itemDef.Id);
				}

				metaDataProvider.Delete(itemDef);

				return null;
			}
			catch (Exception e)
			{
				Log.Warn(e, "Reloading item: {Id} from local store was failed", itemDef.Id);
				return null;
			}
		}

		/// <summary>
		/// True means loading may go ahead. The file is checked only when the item has a
		/// LocalStoreId, the cache persists and CheckFileOnStart is set. Example: recorded Size
		/// 2048 and file length 2000 give false, so the item is skipped and its metadata deleted.
		/// </summary>
		private bool CheckResolvedFile(ISydenorCacheItem itemDef)
		{
			if (string.IsNullOrEmpty(itemDef.LocalStoreId) ||
				!setup.Persist ||
				!setup.CheckFileOnStart )
			{
				return true;
			}

			var resolvedFile = new FileInfo(itemDef.LocalStoreId);
			return resolvedFile.Exists && resolvedFile.Length == itemDef.Size;
		}

		private void ResolveQuery(CacheItemQueryResolve<T> toResolve)
		{
			if (Debug)
			{
				Log.Debug("Resolving query: {Query} | ThreadId: {ThreadId}", toResolve.Query, Thread.CurrentThread.ManagedThreadId);
			}

			try
			{
				// The result set here is the Task from ProcessGet, which then runs on its own.
				// Only synchronous exceptions reach the catch below.
				switch (toResolve.Query.Type)
				{
					case CacheItemQueryType.Get:
						toResolve.CompletionSource.SetResult(ProcessGet(toResolve.Query.Id, false, toResolve.CancellationToken));
						break;
					case CacheItemQueryType.ForceRefreshedGet:
						toResolve.CompletionSource.SetResult(ProcessGet(toResolve.Query.Id, true, toResolve.CancellationToken));
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(toResolve.Query.Type), $"Query type {toResolve.Query.Type} is not supported");
				}
			}
			catch (Exception e)
			{
				Log.Warn("Query item cannot be resolved, cause: {Message}", e.Message);
				toResolve.CompletionSource.SetException(e);
			}
		}

		private void ResolveManipulation(ManipulationCacheResolve toResolve)
		{
			if (Debug)
			{
				Log.Debug("Resolving manipulation: {Manipulation} | ThreadId: {ThreadId}", toResolve.Manipulation, Thread.CurrentThread.ManagedThreadId);
			}

			try
			{
				switch (toResolve.Manipulation.Type)
				{
					case CacheManipulationType.DeleteItem:
						toResolve.CompletionSource.SetResult(ProcessDeleteItemAsync(toResolve.Manipulation));
						break;
					case CacheManipulationType.CleanUnused:
						toResolve.CompletionSource.SetResult(CleanUnused());
						break;
					case CacheManipulationType.CheckAndClearOverSize:
						toResolve.CompletionSource.SetResult(ProcessClearItemsOverSize());
						break;
					case CacheManipulationType.DeleteAll:
						toResolve.CompletionSource.SetResult(ProcessDeleteAllAsync());
						break;
					case CacheManipulationType.InvalidateAll:
						toResolve.CompletionSource.SetResult(ProcessInvalidateAllAsync());
						break;
					case CacheManipulationType.InvalidateItem:
						toResolve.CompletionSource.SetResult(ProcessInvalidateItemAsync(toResolve.Manipulation));
						break;
					case CacheManipulationType.AddOrUpdateItem:
						// Only AddOrUpdateItem needs the typed subclass. A manipulation of another
						// runtime type makes this cast throw, and the catch hands that exception
						// to the caller.
						toResolve.CompletionSource.SetResult(ProcessAddOrUpdateItem((AddOrUpdateCacheManipulation<T>) toResolve.Manipulation, toResolve.CancellationToken));
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(toResolve.Manipulation.Type), $"Manipulation type {toResolve.Manipulation.Type} is not supported");
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, "Manipulation job can not be resolved, cause: {Message}", e.Message);
				toResolve.CompletionSource.SetException(e);
			}
		}

		/// <summary>
		/// Counts only items whose tasks finished successfully. The ordering does not affect the
		/// sum.
		/// </summary>
		private long GetItemsTotalSize()
		{
			return cachedItems
				.Values
				.Where(i => i.IsCompleted && !i.IsFaulted && !i.IsCanceled)
				.Select(t => t.Result)
				.OrderBy(i => i.LastUsed)
				.ToList()
				.Sum(i => i.Size);
		}

		/// <summary>
		/// Evicts least recently used items until the total fits setup.TotalSize. Example: limit
		/// 100 and sizes 40 (oldest), 30 and 50 give a total of 120. The oldest item is removed,
		/// leaving 80, and the loop stops.
		/// </summary>
		private async Task ProcessClearItemsOverSize()
		{
			if (!setup.IsSizeLimited)
			{
				return;
			}
			
			// Pending or failed tasks are not counted and cannot be evicted, because they have no
			// item yet.
			var list = cachedItems
				.Values
				.Where(i => i.IsCompleted && !i.IsFaulted && !i.IsCanceled)
				.Select(t => t.Result)
				.OrderBy(i => i.LastUsed)
				.ToList();

			var totalSize = list.Sum(i => i.Size);

			if (totalSize <= setup.TotalSize)
			{
				return;
			}

			double sizeToDecrease = 0;

			var itemsToDelete = new List<ISydenorCacheItem>();
			while (totalSize - sizeToDecrease > setup.TotalSize)
			{
				var item = list.FirstOrDefault();
				// This is reached only if the evictable items cannot bring the total under the
				// limit.
				if (item == null)
				{
					Log.Warn("Cannot process cleanup of cache, because nothing to delete");
					break;
				}

				list.Remove(item);
				cachedItems.Remove(item.Id);
				recoveryCache.Delete(item.Id);
				sizeToDecrease += item.Size;
				
				itemProvider.Delete(item);
				itemsToDelete.Add(item);
			}

			// Metadata is removed in one batch after the entries and stored data have been
			// deleted.
			await metaDataProvider
				.DeleteAll(itemsToDelete)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Removes items not used within their LifeTime. Example: LifeTime of one hour and LastUsed
		/// ninety minutes ago means it is expired and deleted. Pending tasks are kept.
		/// </summary>
		private async Task CleanUnused()
		{
			var now = currentDateTimeProvider.GetNow();

			var list = cachedItems
				.Values
				.Where(i => i.IsCompleted && !i.IsFaulted && !i.IsCanceled && i.Result.LastUsed + i.Result.LifeTime < now)
				.Select(t => t.Result)
				.OrderBy(i => i.LastUsed)
				.ToList();

			foreach (var item in list)
			{
				cachedItems.Remove(item.Id);
				itemProvider.Delete(item);
				recoveryCache.Delete(item.Id);
			}

			await metaDataProvider
				.DeleteAll(list)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// The entry leaves the dictionary at once, so later queries create a fresh item. The
		/// returned Task waits for the old item before deleting it, and faults if that item task
		/// faulted.
		/// </summary>
		private Task ProcessDeleteItemAsync(CacheManipulation manipulation)
		{
			if (!Contains(manipulation.Id))
			{
				return Task.CompletedTask;
			}

			// Contains has already rejected null and empty ids, so this indexer lookup cannot
			// throw.
			var itemTask = cachedItems[manipulation.Id];
			cachedItems.Remove(manipulation.Id);

			return DeleteItemAsync(itemTask);
		}

		private Task ProcessInvalidateItemAsync(CacheManipulation data)
		{
			if (data == null || !Contains(data.Id))
			{
				return Task.CompletedTask;
			}

			// Marks the item in memory and in metadata. An unknown id or a null manipulation does
			// nothing.
			InvalidateItem(cachedItems[data.Id]);
			return metaDataProvider.InvalidateItemAsync(data.Id);
		}

		private Task ProcessInvalidateAllAsync()
		{
			foreach (var itemTask in cachedItems.Values)
			{
				InvalidateItem(itemTask);
			}

			return metaDataProvider.InvalidateAllAsync();
		}

		/// <summary>
		/// A finished item is flagged now, a pending one once it succeeds, and a faulted or
		/// cancelled one not at all.
		/// </summary>
		private static void InvalidateItem(Task<ISydenorCacheItem<T>> itemTask)
		{
			if (itemTask.IsCompletedSuccessfully)
			{
				itemTask.Result.IsInvalidated = true;
			}
			else if (!itemTask.IsCompleted)
			{
				var _ = itemTask.ContinueWith(task =>
				{
					if (task.IsCompletedSuccessfully)
					{
						task.Result.IsInvalidated = true;
					}
				});
			}
		}

		private Task ProcessDeleteAllAsync()
		{
			var toDeleteMetaData = new List<ISydenorCacheItem>();

			// ToList copies the values, so entries can be removed from the dictionary while
			// looping.
			foreach (var itemTask in cachedItems.Values.ToList())
			{
				// Only successfully finished tasks have an item to delete. Faulted or cancelled
				// tasks have no item and are left for GetItemAsync to restore or recreate.
				if (itemTask.IsCompletedSuccessfully)
				{
					var item = itemTask.Result;
					cachedItems.Remove(item.Id);
					recoveryCache.Delete(item.Id);

					itemProvider.Delete(item);
					toDeleteMetaData.Add(item);
				}
				else
				{
					InvalidateItem(itemTask);
				}
			}

			// The provider receives only the deleted items. Its name indicates that the metadata
			// of the rest is invalidated.
			return metaDataProvider.DeleteItemsInvalidateOthersAsync(toDeleteMetaData);
		}

		private Task ProcessAddOrUpdateItem(AddOrUpdateCacheManipulation<T> manipulation, CancellationToken ct)
		{
			// The new Task captures the old one, so the update runs after any earlier work on the
			// same id.
			var isOldItemExists = cachedItems.TryGetValue(manipulation.Id, out var itemTask);
			var newItemTask = ProcessAddOrUpdateItemTask(manipulation, itemTask, ct);

			if (isOldItemExists)
			{
				cachedItems[manipulation.Id] = newItemTask;
			}
			else
			{
				cachedItems.Add(manipulation.Id, newItemTask);
			}

			return newItemTask;
		}

		private async Task<ISydenorCacheItem<T>> ProcessAddOrUpdateItemTask(AddOrUpdateCacheManipulation<T> manipulation, Task<ISydenorCacheItem<T>> oldItemTask, CancellationToken ct)
		{
			var newValue = manipulation.Data;

			// With an update function, the current value is transformed. If the id is not cached,
			// the item is first created through the provider, and that creation then counts as the
			// old item to update.
			if (manipulation.HasUpdateFnc)
			{
				if (oldItemTask == null)
				{
					oldItemTask = CreateItemAsync(manipulation.Id, ct);
				}

				var oldItem = await oldItemTask.ConfigureAwait(false);
				newValue = await manipulation.UpdateFnc(oldItem.Get()).ConfigureAwait(false);
			}

			ISydenorCacheItem<T> newItem;

			if (oldItemTask != null)
			{
				var oldItem = await oldItemTask.ConfigureAwait(false);
				
				newItem = itemProvider.Update(
					newValue,
					oldItem);
			}
			else
			{
				newItem = itemProvider.Add(
					manipulation.Id,
					newValue);
			}

			recoveryCache.AddOrUpdate(manipulation.Id, newItem);
			
			await metaDataProvider
				.AddOrUpdate(newItem)
				.ConfigureAwait(false);
			
			// Cancellation is checked only after storage and metadata are written. A cancelled
			// caller therefore still leaves the new item persisted, but gets no result.
			ct.ThrowIfCancellationRequested();
			return newItem;
		}

		private async Task DeleteItemAsync(Task<ISydenorCacheItem<T>> itemTask)
		{
			var item = await itemTask.ConfigureAwait(false);

			await metaDataProvider
				.Delete(item)
				.ConfigureAwait(false);

			itemProvider.Delete(item);
			recoveryCache.Delete(item.Id);
		}

		/// <summary>
		/// Drains jobs in enqueue order until the queue is empty or ct is cancelled. Jobs left
		/// behind after cancellation stay queued for the next pass.
		/// </summary>
		private async Task<int> Resolve(CancellationToken ct)
		{
			if (Debug)
			{
				Log.Debug("Resolving start | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
			}

			var processed = 0;
			while (jobQueue.Count > 0 && !ct.IsCancellationRequested)
			{
				if (jobQueue.TryDequeue(out var toResolve))
				{
					switch (toResolve.Type)
					{
						case CacheJobType.Query:
							ResolveQuery((CacheItemQueryResolve<T>) toResolve);
							break;
						case CacheJobType.Manipulation:
							ResolveManipulation((ManipulationCacheResolve) toResolve);
							break;
						default:
							Log.Warn("Type is not supported: {Type}", toResolve.Type);
							break;
					}
					
					processed++;
				}
			}

			if (Debug)
			{
				Log.Debug("Resolving end, result: {Result}", processed);
			}

			// The oversize check runs after every pass, directly rather than as a queued job, and
			// only when setup judges the current total size to need it.
			if (!ShouldCleanUp())
			{
				return processed;
			}
			
			if (Debug)
			{
				Log.Debug("Cache: {Name} is oversize, need to be clean up", setup.Name);
			}

			await ProcessClearItemsOverSize();
			
			return processed;
		}

		private bool ShouldCleanUp()
		{
			var size = GetItemsTotalSize();
			return setup.ShouldBeCleanUpProcessed(size);
		}

		private async Task<ISydenorCacheItem<T>> CreateItemAsync(string id, CancellationToken ct)
		{
			if (Debug)
			{
				Log.Debug("Create item with Id: {Id} started | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
			}
			
			var item = await itemProvider
				.ResolveAsync(id, ct)
				.ConfigureAwait(false);

			// The item is stored in the recovery cache before the cancellation check, so even a
			// cancelled create leaves it available to GetInstantly and restore.
			recoveryCache.AddOrUpdate(id, item);
			
			ct.ThrowIfCancellationRequested();

			await metaDataProvider
				.AddOrUpdate(item)
				.ConfigureAwait(false);
			
			ct.ThrowIfCancellationRequested();

			if (Debug)
			{
				Log.Debug("Create item with Id: {Id} ended | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
			}
			
			return item;
		}

		/// <summary>
		/// Awaits the previous Task for this id. On failure it restores from local store or the
		/// recovery cache, and failing that creates the item anew. A restored or awaited item is
		/// then refreshed when stale or forced, and its LastUsed is updated.
		/// </summary>
		private async Task<ISydenorCacheItem<T>> GetItemAsync(string id, Task<ISydenorCacheItem<T>> itemTask, bool forceRefresh, CancellationToken ct)
		{
			if (Debug)
			{
				Log.Debug("Get item with Id: {Id} started | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
			}

			ISydenorCacheItem<T> item;

			try
			{
				item = await itemTask.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Debug(e, "Cache resolving task finished by error. Try to restore from local store");

				item = await TryToRestoreItem(id);

				if (item == null)
				{
					if (Debug)
					{
						Log.Debug("item was not restored from local store. Try to create new one");
					}

					// A newly created item is returned as is, with no refresh and no LastUsed
					// update.
					return await CreateItemAsync(id, ct);
				}
			}

			ct.ThrowIfCancellationRequested();

			if (Debug)
			{
				Log.Debug("Get item with Id: {Id} started | ThreadId: {ThreadId}", item.Id, Thread.CurrentThread.ManagedThreadId);
			}

			// Example: ValidityTime of ten minutes and LastUpdated fifteen minutes ago trigger a
			// refresh even without forceRefresh.
			if (ShouldBeRefreshed(item) || (forceRefresh && CanExecuteForceRefresh(item)))
			{
				if (Debug)
				{
					Log.Debug("Get item with Id: {Id} - refresh start | ThreadId: {ThreadId}", item.Id, Thread.CurrentThread.ManagedThreadId);
				}

				try
				{
					var refreshedItem = await itemProvider
						.Refresh(item, ct)
						.ConfigureAwait(false);

					recoveryCache.AddOrUpdate(id, refreshedItem);
					refreshedItem.LastUpdated = currentDateTimeProvider.GetNow();
					
					if (Debug)
					{
						Log.Debug("Get item with Id: {Id} - refresh end | ThreadId: {ThreadId}", item.Id, Thread.CurrentThread.ManagedThreadId);
					}

					await metaDataProvider
						.AddOrUpdate(refreshedItem)
						.ConfigureAwait(false);

					return refreshedItem;
				}
				catch (OperationCanceledException)
				{
					// Cancellation propagates. Any other refresh error falls through, and the old
					// item is returned with LastUsed updated.
					throw;
				}
				catch (Exception e)
				{
					Log.Debug(e, "Item with id: {Id} cannot be refreshed, cause: {Message}, return old version", item.Id, e.Message);
				}
			}
			
			ct.ThrowIfCancellationRequested();

			item.LastUsed = currentDateTimeProvider.GetNow();
			
			await metaDataProvider
				.AddOrUpdate(item)
				.ConfigureAwait(false);

			return item;
		}

		/// <summary>
		/// Loads from the metadata entry, falling back to the recovery cache. Only when both give
		/// nothing is the metadata entry deleted. Any exception is logged and gives null.
		/// </summary>
		private async Task<ISydenorCacheItem<T>> TryToRestoreItem(string id)
		{
			try
			{
				var metaItem = await metaDataProvider.TryGetItemAsync(id);

				if (metaItem != null)
				{
					var item = itemProvider.Load(metaItem);

					if (item == null)
					{
						item = recoveryCache.Get(id);

						if (item == null)
						{
							await metaDataProvider.Delete(metaItem);
						}
					}

					return item;
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, "Item with id: {Id} cannot be restored", id);
			}

			return null;
		}

		/// <summary>
		/// A zero limit allows every forced refresh. Otherwise enough time must have passed since
		/// LastUpdated. Example: a five-minute limit and a refresh three minutes ago mean the force
		/// is ignored.
		/// </summary>
		private bool CanExecuteForceRefresh(ISydenorCacheItem<T> item)
		{
			return item != null && 
				(setup.ForceRefreshTimeLimit == TimeSpan.Zero || 
					currentDateTimeProvider.GetNow() - item.LastUpdated > setup.ForceRefreshTimeLimit);
		}

		/// <summary>
		/// The returned Task is also stored as the id's newest entry, so the next job for the id
		/// waits on it.
		/// </summary>
		private Task<ISydenorCacheItem<T>> ProcessGet(string id, bool forceRefresh, CancellationToken ct)
		{
			if (Debug)
			{
				Log.Debug("ProcessGet item started {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
			}

			if (!cachedItems.ContainsKey(id))
			{
				cachedItems.Add(id, CreateItemAsync(id, ct));
			}
			else
			{
				cachedItems[id] = GetItemAsync(id, cachedItems[id], forceRefresh, ct);
			}

			if (Debug)
			{
				Log.Debug("ProcessGet item end {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
			}

			return cachedItems[id];
		}

		private bool ShouldBeRefreshed(ISydenorCacheItem<T> item)
		{
			if (item == null)
			{
				return false;
			}

			return item.IsInvalidated || currentDateTimeProvider.GetNow() - item.LastUpdated > item.ValidityTime;
		}

		/// <summary>
		/// DependOnUser selects the user-operation token, so that token's cancellation stops
		/// waiting callers.
		/// </summary>
		private CancellationToken GetMainSyncCancellationToken()
		{
			if (!setup.DependOnUser)
			{
				return cancellationTokenProvider.GetOperationToken();
			}
			
			return cancellationTokenProvider.GetUserOperationToken();
		}
		private async Task<Task<ISydenorCacheItem<T>>> AddToQueue(CacheItemQueryResolve<T> jobToResolve)
		{
			jobQueue.Enqueue(jobToResolve);
			
			if (Debug)
			{
				Log.Debug("Query: {Job} wait for completion | ThreadId: {ThreadId}", jobToResolve, Thread.CurrentThread.ManagedThreadId);
			}
			
			await WaitToComplete(jobToResolve).ConfigureAwait(false);

			// The inner work Task is unwrapped from the completion source and returned without
			// being awaited.
			return await jobToResolve.CompletionSource.Task.ConfigureAwait(false);
		}

		private async Task<Task> AddToQueue(ManipulationCacheResolve jobToResolve)
		{
			jobQueue.Enqueue(jobToResolve);
			
			if (Debug)
			{
				Log.Debug("Manipulation: {Manipulation} wait for completion | ThreadId: {ThreadId}", jobToResolve, Thread.CurrentThread.ManagedThreadId);
			}
			
			await WaitToComplete(jobToResolve).ConfigureAwait(false);

			return await jobToResolve.CompletionSource.Task.ConfigureAwait(false);
		}
		
		/// <summary>
		/// The token is read again on each pass, and a cancelled token throws before the resolver
		/// is driven again. If a resolver pass ends without running this job, for example because
		/// it was enqueued after the queue looked empty, the loop starts another pass.
		/// </summary>
		private async Task WaitToComplete(BaseCacheResolve resolve)
		{
			while (!resolve.CommonCompletionTask.IsCompleted)
			{
				var mainToken = GetMainSyncCancellationToken();
				mainToken.ThrowIfCancellationRequested();
				await Task.WhenAny(resolve.CommonCompletionTask, resolverTask.GetOrInvokeAsync(mainToken))
					.ConfigureAwait(false);
			}
		}
	}
}
