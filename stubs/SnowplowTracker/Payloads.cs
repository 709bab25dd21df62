// Stand-in for SnowplowTracker.Payloads: the event's field map (tracker protocol) and the
// self-describing JSON (schema plus data) that events and contexts are made of.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SnowplowTracker.Payloads
{
    /// <summary>
    /// The fields of one event as the collector receives them, e.g. "e", "eid", "ue_pr".
    /// </summary>
    public class TrackerPayload
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>
        /// Sets a field; null or empty values are left out.
        /// </summary>
        public void Add(string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                fields[key] = value;
            }
        }

        public string Get(string key)
        {
            return fields.TryGetValue(key, out string value) ? value : null;
        }

        public void Remove(string key)
        {
            fields.Remove(key);
        }

        public Dictionary<string, string> GetDictionary()
        {
            return new Dictionary<string, string>(fields);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(fields);
        }
    }

    /// <summary>
    /// JSON of the form {"schema": ..., "data": ...}.
    /// </summary>
    public class SelfDescribingJson
    {
        public SelfDescribingJson(string schema, object data)
        {
            Schema = schema;
            Data = data;
        }

        public string Schema { get; }

        public object Data { get; }

        public Dictionary<string, object> GetDictionary()
        {
            return new Dictionary<string, object> { { "schema", Schema }, { "data", Data } };
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(GetDictionary());
        }
    }
}
