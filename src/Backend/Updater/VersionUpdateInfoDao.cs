/*
 * Stores one VersionUpdateInfo record as JSON under a single fixed key that is shared by the whole
 * app, not kept per user. Save rejects null, and RemoveAll deletes the record.
 */
using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Updater
{
    public class VersionUpdateInfoDao : BaseDao
    {
        public VersionUpdateInfoDao(IStorageManager storageManager = null)
            : base(storageManager)
        {
        }

        public VersionUpdateInfo Load()
        {
            var versionDataKey = GetCdnVersionDataKey();
            return storage.LoadJson<VersionUpdateInfo>(versionDataKey);
        }

        public void Save(VersionUpdateInfo versionInfo)
        {
            if(versionInfo == null)
            {
                throw new ArgumentNullException(nameof(versionInfo));
            }
            
            var versionDataKey = GetCdnVersionDataKey();
            storage.SaveJson<VersionUpdateInfo>(versionDataKey, versionInfo);
        }

        public override void RemoveAll()
        {
            var versionDataKey = GetCdnVersionDataKey();
            storage.Delete(versionDataKey);
        }

        /// <summary>
        /// Load, Save and RemoveAll all build the same key from "version" and "updateInfo", so they
        /// always address the same record.
        /// </summary>
        private static string GetCdnVersionDataKey()
        {
            return StorageManager.CreateKey("version", "updateInfo");
        }
    }
}
