/*
 * Persists a set of integer hashes as a JSON array in storage, under a key each subclass supplies
 * through GetKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging
{
    public abstract class LogOnceBaseDao : BaseDao
    {
        protected LogOnceBaseDao() : base(null)
        {
        }

        protected abstract string GetKey();
        public HashSet<int> Load()
        {
            var value = storage.LoadJson<int[]>(GetKey());
            // Nothing stored under the key gives an empty set; duplicate stored entries collapse
            // into one.
            return value != null ? new HashSet<int>(value) : new HashSet<int>();
        }

        public void Save(HashSet<int> set)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }
            
            var toSave = set.ToArray();
            storage.SaveJson(GetKey(), toSave);
        }
    }
}
