/*
 * Stores one user's set of already logged hashes under a key built from the user id, so each user
 * keeps a separate set; RemoveAll deletes it.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging
{
    public class LogOncePerUserDao : LogOnceBaseDao
    {
        private readonly int userId;

        public LogOncePerUserDao(int userId)
        {
            this.userId = userId;
        }

        protected override string GetKey()
        {
            return StorageManager.CreateUserKey(userId, "log", "userLogOnce");
        }

        public override void RemoveAll()
        {
            storage.Delete(GetKey());
        }
    }
}
