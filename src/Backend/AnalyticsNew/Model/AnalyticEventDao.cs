/*
 * Stores analytic event containers as JSON in the storage inherited from BaseDao. Each container
 * sits under the "analyticEvents" parent key, with the decimal text of its TimeStamp as the child
 * id. Save writes or overwrites one entry, Delete removes the entry whose id matches the
 * container's timestamp, and LoadAll and RemoveAll walk the child keys of the parent. Two
 * containers with the same TimeStamp share one key, so the later save replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.AnalyticsNew.Model
{
    public class AnalyticEventDao : BaseDao
    {
        private const string AnalyticsEventsDaoName = "analyticEvents";
        
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public AnalyticEventDao() : base(null)
        {
        }
        
        public async Task<IEnumerable<AnalyticEventsContainer>> LoadAllAsync()
        {
            // The synchronous load runs on a thread-pool thread.
            return await Task.Run(LoadAll);
        }
        
        public IEnumerable<AnalyticEventsContainer> LoadAll()
        {
            var res = new List<AnalyticEventsContainer>();
            // Each child key found under the parent is turned back into a full key before loading,
            // and results follow the order GetSubKeys returns.
            storage.GetSubKeys(GetAnalyticEventKey(), true).ForEach(subKey =>
            {
                var key = GetAnalyticEventKey(subKey);
                res.Add(storage.LoadJson<AnalyticEventsContainer>(key));
            });
            return res;
        }

        public void Save(AnalyticEventsContainer analyticEvents)
        {
            if (analyticEvents == null)
            {
                throw new ArgumentNullException(AnalyticsEventsDaoName);
            }
            // The id is the timestamp in decimal; for example 123456 is stored under the child id
            // "123456".
            var id = analyticEvents.TimeStamp.ToString();
            storage.SaveJson(GetAnalyticEventKey(id), analyticEvents);
            LogDebug("Analytic events dao has been saved ID:" + id + ".");
            AnalyticsLog.Info("Analytic events dao has been saved ID:" + id + ".");
        }

        public void Delete(AnalyticEventsContainer eventsContainer)
        {
            // Only TimeStamp is used to find the entry, so any container with the same timestamp
            // deletes the same stored entry.
            var id = eventsContainer.TimeStamp.ToString();
            storage.Delete(GetAnalyticEventKey(id));
            LogDebug("Analytic events dao has been deleted ID:" + id + ".");
        }

        public override void RemoveAll()
        {
            var parentKey = GetAnalyticEventKey();
            // Only the child entries are deleted; the parent key itself is left as it is.
            foreach (var subKey in storage.GetSubKeys(parentKey, true))
                storage.Delete(GetAnalyticEventKey(subKey));
        }

        private static string GetAnalyticEventKey()
        {
            return StorageManager.CreateKey(AnalyticsEventsDaoName);
        }

        private static string GetAnalyticEventKey(string localId)
        {
            return StorageManager.CreateKey(AnalyticsEventsDaoName, localId);
        }

        private static void LogDebug(string message)
        {
            if(Log.IsDebugEnabled)Log.Debug(message);
        }
    }
}
