/*
 * Stores each cached value of type T as JSON in the storage manager, under a key built from the
 * DAO's root path and the item id. RemoveAll clears everything under that root.
 */
using System.Linq;
using NLog;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Cache
{
    public class CachedItemDao<T> : BaseDao, ICachedItemDao<T>
    {
        private readonly string daoRootPath;

        public CachedItemDao(string daoRootPath, IStorageManager storage = null): base(storage)
        {
            this.daoRootPath = daoRootPath;
        }

        public override void RemoveAll()
        {
            storage.DeleteAll(daoRootPath);
        }

        public void SaveOrUpdate(string id, T value)
        {
            storage.SaveJson(GetKey(id), value);
        }

        public T Get(string id)
        {
            return storage.LoadJson<T>(GetKey(id));
        }

        public bool Exists(string id)
        {
            // Lists the sub keys under the root and looks for one equal to the raw id rather than
            // to the combined key from GetKey, so each call scans the root's entries.
            return storage.GetSubKeys(daoRootPath, true).Any(i => i == id);
        }
        
        public void Delete(string id)
        {
            storage.Delete(GetKey(id));
        }

        private string GetKey(string itemKey)
        {
            return StorageManager.CreateKey(daoRootPath, itemKey);
        }
    }
}
