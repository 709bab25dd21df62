/*
 * Stores the app-wide set of already logged hashes under one fixed storage key; RemoveAll deletes
 * it.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging
{
    public class LogOncePerAppDao : LogOnceBaseDao
    {
        protected override string GetKey()
        {
            return StorageManager.CreateKey("log", "appLogOnce");
        }

        public override void RemoveAll()
        {
            storage.Delete(GetKey());
        }
    }
}
