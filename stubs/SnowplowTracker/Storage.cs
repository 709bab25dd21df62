// Stand-in for SnowplowTracker.Storage: where events wait until the collector has taken them,
// in memory or in a file under the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SnowplowTracker.Payloads;
using UnityEngine;

namespace SnowplowTracker.Storage
{
    /// <summary>
    /// Unsent events, oldest first, each under an id.
    /// </summary>
    public interface IStore
    {
        void AddEvent(TrackerPayload payload);

        /// <summary>
        /// Up to count of the oldest events, left in the store.
        /// </summary>
        List<KeyValuePair<Guid, TrackerPayload>> GetEvents(int count);

        void DeleteEvents(IEnumerable<Guid> ids);
    }

    /// <summary>
    /// Keeps unsent events in memory; past the capacity the oldest are dropped.
    /// </summary>
    public class InMemoryEventStore : IStore
    {
        private readonly int capacity;
        private readonly List<KeyValuePair<Guid, TrackerPayload>> events = new List<KeyValuePair<Guid, TrackerPayload>>();

        public InMemoryEventStore(int capacity)
        {
            this.capacity = capacity;
        }

        public void AddEvent(TrackerPayload payload)
        {
            lock (events)
            {
                events.Add(new KeyValuePair<Guid, TrackerPayload>(Guid.NewGuid(), payload));
                if (events.Count > capacity)
                {
                    events.RemoveRange(0, events.Count - capacity);
                }
            }
        }

        public List<KeyValuePair<Guid, TrackerPayload>> GetEvents(int count)
        {
            lock (events)
            {
                return events.Take(count).ToList();
            }
        }

        public void DeleteEvents(IEnumerable<Guid> ids)
        {
            var gone = new HashSet<Guid>(ids);
            lock (events)
            {
                events.RemoveAll(e => gone.Contains(e.Key));
            }
        }
    }

    /// <summary>
    /// Keeps unsent events in a file under Application.persistentDataPath, rewritten on every
    /// change, so they survive a restart.
    /// </summary>
    public class EventStore : IStore
    {
        private readonly string path;
        private readonly List<KeyValuePair<Guid, Dictionary<string, string>>> events;

        /// <summary>
        /// With keepStoredEvents the events left in the file by an earlier run are sent too;
        /// otherwise the file starts empty.
        /// </summary>
        public EventStore(string filename, bool keepStoredEvents)
        {
            path = Path.Combine(Application.persistentDataPath, filename);
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            events = keepStoredEvents && File.Exists(path)
                ? JsonConvert.DeserializeObject<List<KeyValuePair<Guid, Dictionary<string, string>>>>(File.ReadAllText(path))
                  ?? new List<KeyValuePair<Guid, Dictionary<string, string>>>()
                : new List<KeyValuePair<Guid, Dictionary<string, string>>>();
            Save();
        }

        public void AddEvent(TrackerPayload payload)
        {
            lock (events)
            {
                events.Add(new KeyValuePair<Guid, Dictionary<string, string>>(Guid.NewGuid(), payload.GetDictionary()));
                Save();
            }
        }

        public List<KeyValuePair<Guid, TrackerPayload>> GetEvents(int count)
        {
            lock (events)
            {
                return events.Take(count).Select(e => new KeyValuePair<Guid, TrackerPayload>(e.Key, ToPayload(e.Value))).ToList();
            }
        }

        public void DeleteEvents(IEnumerable<Guid> ids)
        {
            var gone = new HashSet<Guid>(ids);
            lock (events)
            {
                events.RemoveAll(e => gone.Contains(e.Key));
                Save();
            }
        }

        private static TrackerPayload ToPayload(Dictionary<string, string> fields)
        {
            var payload = new TrackerPayload();
            foreach (KeyValuePair<string, string> pair in fields)
            {
                payload.Add(pair.Key, pair.Value);
            }

            return payload;
        }

        private void Save()
        {
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(events));
            File.Move(temporary, path, true);
        }
    }
}
