/*
 * The payload of one analytics request: client id, user id, a microsecond timestamp, user
 * properties and the event list, with the DataMember names as wire keys. AnalyticEventDao also
 * uses TimeStamp as the storage id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.AnalyticsNew.Model
{
    public class AnalyticEventsContainer
    {
        [DataMember(Name = "client_id")]
        public string ClientId { get; set; }
        
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }
        
        [DataMember(Name = "timestamp_micros")]
        public long TimeStamp { get; set; }
        
        [DataMember(Name = "user_properties")]
        public Dictionary<string, object> UserProperties { get; set; }

        public void AddUserProperty(string key, string value)
        {
            // UserProperties stays null until the first property is added.
            if (UserProperties == null)
            {
                UserProperties = new Dictionary<string, object>();
            }
            // Each value is wrapped in an object with a single "value" member. Dictionary.Add
            // throws ArgumentException when the key already exists.
            UserProperties.Add(key, new UserPropertyItem(value));
        }
        
        [DataMember(Name = "events")] 
        public List<AnalyticEvent> Events { get; set; } = new List<AnalyticEvent>();
    }

    [Serializable]
    public class UserPropertyItem
    {
        /// <summary>
        /// The parameterless constructor leaves Value null.
        /// </summary>
        public UserPropertyItem() : this(null)
        {
        }

        public UserPropertyItem(string value)
        {
            Value = value;
        }
        
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
