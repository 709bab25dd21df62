/*
 * Base class for data access objects. It takes an IStorageManager, or pulls one from the IoC
 * container, and lets subclasses reject a loaded record whose stored Id does not match the
 * expected one.
 */
using JetBrains.Annotations;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage
{
	public abstract class BaseDao
	{
		protected readonly IStorageManager storage;

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		protected BaseDao(IStorageManager storage = null){
			this.storage = storage ?? Caliburn.Micro.IoC.Get<IStorageManager>();
		}

		public abstract void RemoveAll();

		/// <summary>
		/// A null record counts as a match. On a mismatch, for example a record with Id 5 loaded
		/// while expecting 7, it logs the key, passes it to MoveError so the entry is not loaded
		/// again, and returns false.
		/// </summary>
		protected bool CheckId(BaseData data, int id, string key)
		{
			if (data == null || data.Id == id) {
				return true;
			}
			Log.Error("Wrong Id, key: " + key);
			storage.MoveError(key);
			return false;
		}
	}
}
