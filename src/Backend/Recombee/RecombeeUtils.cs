/*
 * Converts app ids into Recombee item ids and maps recommendation values onto RecombeeItemData.
 * Item ids are built by prefixing the entity type, and for events the event type as well. Mapping
 * walks RecombeeItemData's public properties by reflection and fills each one whose RecombeeName
 * key appears in the recommendation, converting the raw value through ConvertType.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Recombee.ApiClient.Bindings;
using Sydenor.Backend.Recombee.Models;

namespace Sydenor.Backend.Recombee
{
    public static partial class RecombeeUtils
    {
	    public static string ToRecombeeItemId(string itemId, RecombeeEntityType entityType, RecombeeEventType? eventType = null)
	    {
		    // An event id needs its event type to pick a prefix, so a missing event type throws
		    // before the switch.
		    if (entityType == RecombeeEntityType.Event && eventType == null)
		    {
			    throw new ArgumentNullException(nameof(entityType));
		    }
			
		    switch (entityType)
		    {
			    case RecombeeEntityType.Event:
				    // Id 7 as a race gives event-race-7; every other event type gives
				    // event-groupRide-7.
				    return eventType == RecombeeEventType.Race
					    ? $"event-race-{itemId}"
					    : $"event-groupRide-{itemId}";
			    case RecombeeEntityType.Route:
				    return $"route-{itemId}";
			    case RecombeeEntityType.Workout:
				    return $"workout-{itemId}";
			    case RecombeeEntityType.Challenge:
				    return $"challenge-{itemId}";
			    default:
				    throw new ArgumentOutOfRangeException(nameof(entityType));
		    }
	    }

        /// <summary>
        /// Select is lazy, so each enumeration of the result maps the recommendations again.
        /// </summary>
        public static IEnumerable<RecombeeItemData> ToRecombeeItems(this Recommendation[] recommendations)
        {
            return recommendations.Select(recommendation => recommendation.ToRecombeeItem());
        }

        public static RecombeeItemData ToRecombeeItem(this Recommendation recommendation)
        {
            // Writes the Id into the value map so the itemId attribute on ItemId picks it up; this
            // changes the caller's recommendation object.
            recommendation.Values["itemId"] = recommendation.Id;

            var result = new RecombeeItemData();

            foreach (PropertyInfo propertyInfo in typeof(RecombeeItemData).GetProperties())
            {
                string propertyName = propertyInfo.GetCustomAttributes(true)
                    .OfType<RecombeeNameAttribute>()
                    ?.FirstOrDefault()
                    ?.Name;

                // Properties without the attribute, such as the computed EntityType, are skipped,
                // which also keeps SetValue away from getter-only properties; keys absent from
                // Values leave the property at its default.
                if (!string.IsNullOrEmpty(propertyName) && recommendation.Values.ContainsKey(propertyName))
                {
                    object value = recommendation.Values[propertyName];

                    // Nullable properties convert to their underlying type, so a long? property
                    // asks ConvertType for long.
                    Type type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                    object convertValue = ConvertType(value, type);

                    propertyInfo.SetValue(result, convertValue, null);
                }
            }

            return result;
        }
    }
}
