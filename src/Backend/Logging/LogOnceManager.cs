using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Sydenor.Backend.Logging
{
    [UsedImplicitly]
    public class LogOnceManager
    {
        /// To prevent some aggressive logging, try to log only for once for given hash
        /// Warning - although it is logged just once (per user) and it has cached value, the exception must be created everytime

        private readonly HashSet<int> loggedPerApp = new HashSet<int>();
        private LogOncePerUserDao userDao;
        private readonly LogOnceBaseDao appDao;

        // To avoid hashing exceptions - which can take quite a long
        private HashSet<int> loggedPerUser;

        public LogOnceManager()
        {
            appDao = new LogOncePerAppDao();
            LoadAppDao();
        }

        /// <summary>
        /// A negative user id means no user: per-user once-logging is then off and
        /// CheckAndAddLogPerUser always returns false.
        /// </summary>
        public void SetUserId(int userId)
        {
            userDao = userId < 0 ? null : new LogOncePerUserDao(userId);
            LoadUserDao();
        }

        /// <summary>
        /// Every new hash triggers a full save of the user set, so each first log costs a storage
        /// write.
        /// </summary>
        public bool CheckAndAddLogPerUser(int hash)
        {
            if (userDao == null)
            {
                return false;
            }

            if (loggedPerUser.Contains(hash))
            {
                return false;
            }

            loggedPerUser.Add(hash);
            SaveUserDao();
            return true;
        }

        /// <summary>
        /// With no user the set is null; the save is skipped too because userDao is null.
        /// </summary>
        public void ClearUserHashes()
        {
            loggedPerUser?.Clear();
            SaveUserDao();
        }

        /// <summary>
        /// App hashes are loaded in the constructor, so a hash seen in an earlier run stays
        /// suppressed until ClearAppHashes.
        /// </summary>
        public bool CheckAndAddLogPerApp(int hash)
        {
            if (loggedPerApp.Contains(hash))
            {
                return false;
            }

            loggedPerApp.Add(hash);
            SaveAppDao();
            return true;
        }

        public void ClearAppHashes()
        {
            loggedPerApp.Clear();
            SaveAppDao();
        }

        private void LoadUserDao()
        {
            loggedPerUser = userDao?.Load();
        }

        private void SaveUserDao()
        {
            userDao?.Save(loggedPerUser);
        }

        private void LoadAppDao()
        {
            loggedPerApp.UnionWith(appDao.Load());
        }

        private void SaveAppDao()
        {
            appDao?.Save(loggedPerApp);
        }
    }
}
