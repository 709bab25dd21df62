/*
 * Builds a Snowplow mobile screen_view event. Each instance gets a fresh random GUID as its id.
 * When it is created from a previous view, that view's id, name and type are copied into the
 * previous* fields, so consecutive views form a chain. Name and type are set through fluent
 * methods that ignore null or empty input. Build wraps the current parameter dictionary in an
 * Unstructured self-describing event together with the given contexts.
 */
using System;
using System.Collections.Generic;
using SnowplowTracker.Payloads;
using SnowplowTracker.Events;
using SnowplowTracker.Payloads.Contexts;

namespace Sydenor.Backend.AnalyticsNew.Snowplow.NativeEvent
{
    public class MobileScreenView
    {
        private const string ScreenViewEventSchema = "iglu:com.snowplowanalytics.mobile/screen_view/jsonschema/1-0-0";

        private const string NameParam = "name";
        private const string IdParam = "id";
        private const string TypeParam = "type";
        private const string PreviousNameParam = "previousName";
        private const string PreviousIdParam = "previousId";
        private const string PreviousTypeParam = "previousType";

        private readonly Dictionary<string, object> eventParam;

        /// <summary>
        /// The indexer is used directly because the constructor always sets the id. Type and Name
        /// below are optional and use TryGetValue instead.
        /// </summary>
        private string Id => eventParam[IdParam] as string;
        private string Type => eventParam.TryGetValue(TypeParam, out var type) ? type as string : null;
        private string Name => eventParam.TryGetValue(NameParam, out var name) ? name as string : null;

        private MobileScreenView()
        {
            eventParam = new Dictionary<string, object>();
            // Guid.ToString gives the 36-character hyphenated form, which becomes this view's id.
            WithId(Guid.NewGuid());
        }

        public MobileScreenView(MobileScreenView previous) : this()
        {
            if (previous != null)
            {
                // Each previous* field is written only when non-empty. A predecessor without a
                // name gives previousId and previousType but no previousName.
                WithPreviousId(previous.Id).WithPreviousName(previous.Name).WithPreviousType(previous.Type);
            }
        }

        private MobileScreenView WithId(Guid id)
        {
            eventParam[IdParam] = id.ToString();
            return this;
        }

        public MobileScreenView WithName(string name)
        {
            // Null or empty input is ignored, so an existing name is kept rather than cleared.
            if (!string.IsNullOrEmpty(name))
            {
                eventParam[NameParam] = name;
            }
            return this;
        }

        public MobileScreenView WithType(string type)
        {
            if (!string.IsNullOrEmpty(type))
            {
                eventParam[TypeParam] = type;
            }
            return this;
        }

        private MobileScreenView WithPreviousName(string previousName)
        {
            if (!string.IsNullOrEmpty(previousName))
            {
                eventParam[PreviousNameParam] = previousName;
            }
            return this;
        }

        private MobileScreenView WithPreviousType(string previousType)
        {
            if (!string.IsNullOrEmpty(previousType))
            {
                eventParam[PreviousTypeParam] = previousType;
            }
            return this;
        }

        private MobileScreenView WithPreviousId(string previousId)
        {
            if (!string.IsNullOrEmpty(previousId))
            {
                eventParam[PreviousIdParam] = previousId;
            }
            return this;
        }

        public IEvent Build(List<IContext> contexts)
        {
            // Build reads the dictionary as it is at call time, so fluent calls made afterwards
            // are not in an event built earlier.
            return new Unstructured()
                .SetEventData(new SelfDescribingJson(ScreenViewEventSchema, eventParam))
                .SetCustomContext(contexts)
                .Build();
        }
    }
}
