using System;
using System.Collections.Generic;
using System.IO;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Settings of one cache: its name and place on disk, whether it persists, how long its items
    /// stay valid and are kept, and its size limit.
    /// </summary>
    public class SydenorCacheSetup
    {
        private const string CacheRootDir = "cache";

        public string Name { get; set; }

        /// <summary>
        /// Directories the cache's folder sits in, below the cache root.
        /// </summary>
        public string[] ParentDirs { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Set for a cache of one user's data; such a cache lives in that user's folder and its work
        /// is cancelled when the user's operations are.
        /// </summary>
        public int? UserId { get; set; }

        public bool DependOnUser => UserId.HasValue;

        public bool Persist { get; set; }

        public bool InvalidateDataOnStartUp { get; set; }

        /// <summary>
        /// Checks on start that each persisted item's file exists with the recorded size.
        /// </summary>
        public bool CheckFileOnStart { get; set; } = true;

        /// <summary>
        /// Greatest total size of the items in bytes; 0 means no limit.
        /// </summary>
        public long TotalSize { get; set; }

        public bool IsSizeLimited => TotalSize > 0;

        /// <summary>
        /// How long an item is fresh before it is fetched again.
        /// </summary>
        public TimeSpan DefaultItemValidityTime { get; set; }

        /// <summary>
        /// How long an item is kept at all; a stale item may still be served within it.
        /// </summary>
        public TimeSpan DefaultItemLifeTime { get; set; }

        /// <summary>
        /// A forced refresh of an item updated more recently than this is skipped; zero never skips.
        /// </summary>
        public TimeSpan ForceRefreshTimeLimit { get; set; }

        /// <summary>
        /// True when the items' total size is over the limit.
        /// </summary>
        public bool ShouldBeCleanUpProcessed(long size)
        {
            return IsSizeLimited && size > TotalSize;
        }

        /// <summary>
        /// The cache's folder relative to the data directory, e.g. "cache/avatars/users/5/parts".
        /// </summary>
        public string GetCachePathRelative()
        {
            var parts = new List<object> { CacheRootDir };
            parts.AddRange(ParentDirs ?? Array.Empty<string>());
            if (UserId.HasValue)
            {
                parts.Add(StorageManager.CreateUserKey(UserId.Value));
            }
            parts.Add(Name);
            return StorageManager.CreateKey(parts.ToArray());
        }

        /// <summary>
        /// The cache's folder inside the data directory, created if missing.
        /// </summary>
        public string CreateCachePathAbsolute(string dataDir)
        {
            var path = Path.Combine(dataDir, GetCachePathRelative());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
