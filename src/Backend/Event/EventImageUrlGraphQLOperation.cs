/*
 * Builds a GraphQL request for the cover photo URL of one race or group ride, and reads that URL
 * from the reply. The constructor puts the event id and a GraphQL type name into a fixed query
 * template, and ParseResultObject walks the nested reply to the url string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.GraphQL;

namespace Sydenor.Backend.Event
{
    public class EventImageUrlGraphQLOperation : BaseGraphQLOperation<string>
    {
        public EventImageUrlGraphQLOperation(EventType eventGraphQlType, int eventId, CancellationToken cancellationToken = default)
            : base(cancellationToken: cancellationToken)
        {
            string graphQlType;
            // Only races and group rides have a type name; every other event type throws before
            // any request body is set.
            switch (eventGraphQlType)
            {
                case EventType.Race:
                    graphQlType = "race";
                    break;
                case EventType.GroupRide:
                    graphQlType = "groupRide";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventGraphQlType), eventGraphQlType, null);
            }

            // language=json
            var json = @"
            {""variables"": {},
             ""query"": ""{event(id: ^eventId^, type: ^type^) { coverPhoto { data { attributes { url } } } } }""
            }";
            // The id is inserted as a bare number and the type as a bare identifier, with no
            // quoting in the template.
            json = json
                .Replace("^eventId^", eventId.ToString())
                .Replace("^type^", graphQlType);

            SetJsonBody(json);
        }

        /// <summary>
        /// Follows event, coverPhoto, data and attributes in turn, and returns null at the first
        /// level that is missing or not an object.
        /// </summary>
        protected override string ParseResultObject(IDictionary<string, object> json)
        {
            if (json == null) return null;
            if (!json.TryGetValue("event", out var event_)) return null;
            if (!(event_ is IDictionary<string, object> eventDict)) return null;
            if (!eventDict.TryGetValue("coverPhoto", out var coverPhoto)) return null;
            if (!(coverPhoto is IDictionary<string, object> coverPhotoDict)) return null;
            if (!coverPhotoDict.TryGetValue("data", out var data)) return null;
            if (!(data is IDictionary<string, object> dataDict)) return null;
            if (!dataDict.TryGetValue("attributes", out var attributes)) return null;
            if (!(attributes is IDictionary<string, object> attributesDict)) return null;
            return JsonConvertor.GetString(attributesDict, "url");
        }
    }
}
