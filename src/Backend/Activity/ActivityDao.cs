/*
 * Stores one user's activities as JSON, one entry per activity, under a per-user directory key
 * named by each activity's LocalId. Save writes to the key built from the activity's LocalId, and
 * Load reads it back and checks it against this DAO's userId. LoadAll and RemoveAll walk the
 * directory's sub-keys and skip any name that does not parse as a Guid. Both Save and Delete
 * refuse a default (all-zero) Guid. The storage object comes from BaseDao.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity
{
    public class ActivityDao : BaseDao
    {
        private readonly int userId;

        /// <summary>
        /// Directory key shared by every activity of this user; each activity key is built under it
        /// from the LocalId.
        /// </summary>
        private string ActivitiesUserDirectoryKey => StorageManager.CreateUserKey(userId, "activitiesNew");

        private string GetActivityKey(Guid localId) => StorageManager.CreateKey(ActivitiesUserDirectoryKey, localId);

        public int UserId
        {
            get { return userId; }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        public ActivityDao(int userId) : base(null)
        {
            this.userId = userId;
        }

        public ActivityData Load(Guid localId)
        {
            var key = GetActivityKey(localId);
            var activity = storage.LoadJson<ActivityData>(key);

            if (activity == null)
                return null;

            // An entry owned by another user is moved to the error area and reported as absent, so
            // later loads no longer see it.
            if (activity.User.UserId != userId)
            {
                Log.Error($"Load: wrong UserId: {activity.User.UserId}, key: {key}");
                storage.MoveError(key);
                return null;
            }

            if (activity.LocalId != localId) // may happen when moving local actityt to user working directory (simulating deep copy) 
            {
                Log.Error($"Load: wrong LocalId: {activity.LocalId}, key: {key}");
                // Only the returned object is corrected; the stored JSON keeps the other id until
                // Save writes it back under this key.
                activity.LocalId = localId;
            }

            return activity;
        }

        public void Save(ActivityData activity)
        {
            if (activity == null)
                return;
                
            var localId = activity.LocalId;

            if (localId == default)
            {
                Log.Error("Cannot save activity without LocalId!");
                return;
            }

            var key = GetActivityKey(localId);

            Log.Info($"Saving activity data to local storage -- LocalId: {localId}");

            // Overwrites any earlier entry with the same LocalId, so Save covers both create and
            // update.
            storage.SaveJson(key, activity, p => p.UseEscapedUnicode = true);
        }

        public List<ActivityData> LoadAll()
        {
            var result = new List<ActivityData>();

            foreach (var key in storage.GetSubKeys(ActivitiesUserDirectoryKey))
            {
                Guid localId;
                // Non-Guid sub-keys are ignored, and entries rejected by Load (wrong user or
                // missing) are left out of the result.
                if (!Guid.TryParse(key, out localId))
                    continue;

                var activity = Load(localId);

                if (activity != null)
                    result.Add(activity);
            }

            return result;
        }

        public void Delete(ActivityData activity)
        {
            if (activity == null)
                return;
            
            var localId = activity.LocalId;
            Delete(localId);
        }

        /// <summary>
        /// Deletes by key alone, without loading the entry or checking its owner.
        /// </summary>
        public void Delete(Guid id)
        {
            if (id == default)
            {
                Log.Error("Cannot delete activity without LocalId");
                return;
            }

            var key = GetActivityKey(id);
            storage.Delete(key);
        }

        public override void RemoveAll()
        {
            foreach (var key in storage.GetSubKeys(ActivitiesUserDirectoryKey))
            {
                Guid localId;
                if (!Guid.TryParse(key, out localId))
                    continue;
                
                storage.Delete(GetActivityKey(localId));
            }
        }
    }
}
