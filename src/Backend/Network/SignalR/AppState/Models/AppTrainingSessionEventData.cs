/*
 * JSON models for a training session's results: the user's own entry plus a list of all entries.
 * Each entry is built from a UserSplitResultData by copying the position and long name and
 * converting the time to seconds. Both classes have a parameterless constructor for
 * deserialization and override Equals and GetHashCode to compare by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionEventResult
    {
        [JsonProperty(PropertyName = "userResult")]
        public AppTrainingSessionEventResultItem UserResult { get; set; }

        [JsonProperty(PropertyName = "allResults")]
        public List<AppTrainingSessionEventResultItem> AllResults { get; set; }
        
        public AppTrainingSessionEventResult() 
        {
        }
        
        public AppTrainingSessionEventResult(UserSplitResultData userResult, List<UserSplitResultData> allResults)
        {
            UserResult = new AppTrainingSessionEventResultItem(userResult);
            AllResults = allResults.Select((UserSplitResultData result) =>
            {
                return new AppTrainingSessionEventResultItem(result);
            }).ToList();
        }

        public override bool Equals(object obj)
        {
            // AllResults match when both are null, or when both hold equal items in the same order
            // as checked by SequenceEqual with the item Equals. UserResult uses the default
            // comparer, which also counts two nulls as equal.
            return obj is AppTrainingSessionEventResult result &&
                   EqualityComparer<AppTrainingSessionEventResultItem>.Default.Equals(UserResult, result.UserResult) &&
                   ((AllResults == null && result.AllResults == null) ||
                    (AllResults != null && result.AllResults != null && AllResults.SequenceEqual(result.AllResults)));
        }
        
        public override int GetHashCode()
        {
            int hashCode = -18710803;
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionEventResultItem>.Default.GetHashCode(UserResult);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<AppTrainingSessionEventResultItem>>.Default.GetHashCode(AllResults);
            return hashCode;
        }
    }
    
    public class AppTrainingSessionEventResultItem
    {
        [JsonProperty(PropertyName = "position")]
        public int Position { get; set; }
        
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName = "time")]
        public double Time { get; set; }

        public AppTrainingSessionEventResultItem()
        {
        }
        
        public AppTrainingSessionEventResultItem(UserSplitResultData data)
        {
            Position = data.Position;
            Name = data.NameLong;
            // TotalSeconds keeps fractions, so 1 minute 5.5 seconds becomes 65.5.
            Time = data.Time.TotalSeconds;
        }

        public override bool Equals(object obj)
        {
            // Time is compared exactly as a double, so two values that differ only in the last
            // digit are unequal.
            return obj is AppTrainingSessionEventResultItem result &&
                   Position == result.Position &&
                   Name == result.Name &&
                   Time == result.Time;
        }
        
        public override int GetHashCode()
        {
            // Multiplies a seed by a constant and adds each field's hash, using the same fields
            // that Equals checks. The arithmetic wraps on overflow in the default unchecked
            // context.
            int hashCode = -2073470524;
            hashCode = hashCode * -1521134295 + Position.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            return hashCode;
        }
    }
}
