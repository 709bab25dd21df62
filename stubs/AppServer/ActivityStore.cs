// Stand-in for the app's servers: the uploaded activities, which several groups of calls read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    /// <summary>
    /// One uploaded activity: the decoded ActivityData JSON the program sent, and who sent it when.
    /// </summary>
    public sealed class StoredActivity
    {
        public string Id;
        public string Uid;
        public int UserId;
        public DateTime Received;
        public JsonObject Data;
    }

    /// <summary>
    /// The activities users uploaded; they feed career points, records, estimated FTP, workout
    /// passes, route results and challenge completion.
    /// </summary>
    public sealed class ActivityStore
    {
        private const string Name = "activities";

        private readonly Store store;
        private readonly List<StoredActivity> activities;

        public ActivityStore(Store store)
        {
            this.store = store;
            activities = store.Load<List<StoredActivity>>(Name);
        }

        public StoredActivity Add(User user, JsonObject data)
        {
            var activity = new StoredActivity { Id = Guid.NewGuid().ToString("N"), Uid = user.Uid, UserId = user.UserId, Received = DateTime.UtcNow, Data = data };
            lock (activities)
            {
                activities.Add(activity);
                store.Save(Name, activities);
            }
            return activity;
        }

        public StoredActivity Find(string id)
        {
            lock (activities)
            {
                return activities.FirstOrDefault(a => a.Id == id);
            }
        }

        /// <summary>The activities of one user, oldest first.</summary>
        public List<StoredActivity> Of(string uid)
        {
            lock (activities)
            {
                return activities.Where(a => a.Uid == uid).ToList();
            }
        }

        public List<StoredActivity> All()
        {
            lock (activities)
            {
                return activities.ToList();
            }
        }

        /// <summary>
        /// An activity's time series of an attribute id (NaN where a sample is missing or is not a
        /// number, as the "NaN" strings the program writes), empty when it has none.
        /// </summary>
        public static List<double> Series(JsonObject data, int attribute)
        {
            return data["timeseries"]?[attribute.ToString()] is JsonArray values
                ? values.Select(v => v is JsonValue n && n.TryGetValue<double>(out var x) ? x : double.NaN).ToList()
                : new List<double>();
        }
    }
}
