/*
 * Persists one user's trial challenge progress as JSON under that user's "trial" storage key. It
 * keeps a set of completed task ids and a map from task id to whether that task has been sent.
 * SaveUnsentTask and SaveSentTask both change the map by loading it whole, updating one entry and
 * saving it back. RemoveAll deletes both keys.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeDao : BaseDao
    {
        public int UserId { get; }

        private string TrialUserDirectoryKey => StorageManager.CreateUserKey(UserId, "trial");

        private string CompletedTasksDataKey => StorageManager.CreateKey(TrialUserDirectoryKey, "completedTasks");

        private string SentTasksDataKey => StorageManager.CreateKey(TrialUserDirectoryKey, "sentTasks");

        public TrialChallengeDao(int userId, IStorageManager storageManager = null) 
            : base(storageManager)
        {
            UserId = userId;
        }

        public HashSet<string> LoadCompletedTasks()
        {
            // Returns null when nothing is stored, which callers must tell apart from an empty
            // set; LoadTaskSendingInfo returns an empty map in that case instead.
            List<string> taskList = storage.LoadJson<List<string>>(CompletedTasksDataKey);
            return taskList == null ? null : new HashSet<string>(taskList);
        }

        public void Save(HashSet<string> completedTasks)
        {
            if(completedTasks == null)
            {
                throw new ArgumentNullException(nameof(completedTasks));
            }
            
            storage.SaveJson(CompletedTasksDataKey, completedTasks);
        }

        public Dictionary<string, bool> LoadTaskSendingInfo()
        {
            return storage.LoadJson<Dictionary<string, bool>>(SentTasksDataKey) ?? new Dictionary<string, bool>();
        }

        public void SaveTaskSendingInfo(Dictionary<string, bool> sentTasks)
        {
            if(sentTasks == null)
            {
                throw new ArgumentNullException(nameof(sentTasks));
            }

            storage.SaveJson(SentTasksDataKey, sentTasks);
        }

        public override void RemoveAll()
        {
            storage.Delete(CompletedTasksDataKey);
            storage.Delete(SentTasksDataKey);
        }

        public void SaveUnsentTask(string id)
        {
            UpdateSendingTaskInfo(id, false);
        }

        public void SaveSentTask(string id)
        {
            UpdateSendingTaskInfo(id, true);
        }

        /// <summary>
        /// The indexer assignment adds the id or overwrites its flag, so marking the same id twice
        /// leaves one entry holding the latest value.
        /// </summary>
        private void UpdateSendingTaskInfo(string id, bool value)
        {
            var sentTaskInfo = LoadTaskSendingInfo();
            sentTaskInfo[id] = value;
            SaveTaskSendingInfo(sentTaskInfo);
        }
    }
}
