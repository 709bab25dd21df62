// Stand-in for SnowplowTracker.Events: events the tracker sends; an unstructured
// (self-describing) event carries its data under Snowplow's unstruct_event schema.
using System.Collections.Generic;
using SnowplowTracker.Payloads;
using SnowplowTracker.Payloads.Contexts;

namespace SnowplowTracker.Events
{
    /// <summary>
    /// An event: its own payload fields and the contexts sent with it.
    /// </summary>
    public interface IEvent
    {
        TrackerPayload GetPayload();

        List<IContext> GetContexts();
    }

    /// <summary>
    /// A self-describing event ("e" = "ue").
    /// </summary>
    public class Unstructured : IEvent
    {
        private const string UnstructEventSchema = "iglu:com.snowplowanalytics.snowplow/unstruct_event/jsonschema/1-0-0";

        private SelfDescribingJson eventData;
        private List<IContext> contexts = new List<IContext>();

        public Unstructured SetEventData(SelfDescribingJson data)
        {
            eventData = data;
            return this;
        }

        public Unstructured SetCustomContext(List<IContext> customContexts)
        {
            contexts = customContexts ?? new List<IContext>();
            return this;
        }

        public Unstructured Build()
        {
            return this;
        }

        public TrackerPayload GetPayload()
        {
            var payload = new TrackerPayload();
            payload.Add("e", "ue");
            payload.Add("ue_pr", new SelfDescribingJson(UnstructEventSchema, eventData?.GetDictionary()).ToString());
            return payload;
        }

        public List<IContext> GetContexts()
        {
            return new List<IContext>(contexts);
        }
    }
}
