/*
 * JSON models for a training session summary: career points as integer ride and bonus values,
 * average speed, cadence, power and heart rate, and total time and distance. Each class compares
 * by value. The summary compares its three parts through the default equality comparer, which
 * counts two nulls as equal and otherwise calls the part's own Equals. The JSON names "average"
 * and "total" map to the Averages and Totals properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionSummaryData
    {
        [JsonProperty(PropertyName = "careerPoints")]
        public AppTrainingSessionSummaryCareerPointsData CareerPoints { get; set; }
        
        [JsonProperty(PropertyName = "average")]
        public AppTrainingSessionSummaryAvarageData Averages { get; set; }
        
        [JsonProperty(PropertyName = "total")]
        public AppTrainingSessionSummaryTotalData Totals { get; set; }

        public override bool Equals(object obj)
        {
            // A summary equals another only if all three parts match, so one differing average
            // makes them unequal.
            return obj is AppTrainingSessionSummaryData data &&
                   EqualityComparer<AppTrainingSessionSummaryCareerPointsData>.Default.Equals(CareerPoints, data.CareerPoints) &&
                   EqualityComparer<AppTrainingSessionSummaryAvarageData>.Default.Equals(Averages, data.Averages) &&
                   EqualityComparer<AppTrainingSessionSummaryTotalData>.Default.Equals(Totals, data.Totals);
        }
        
        public override int GetHashCode()
        {
            // Combines the hashes of the three parts, each from its overridden GetHashCode, so
            // equal summaries get equal hashes. A null part contributes 0.
            int hashCode = 1638266051;
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionSummaryCareerPointsData>.Default.GetHashCode(CareerPoints);
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionSummaryAvarageData>.Default.GetHashCode(Averages);
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionSummaryTotalData>.Default.GetHashCode(Totals);
            return hashCode;
        }
    }

    public class AppTrainingSessionSummaryAvarageData
    {
        [JsonProperty(PropertyName = "speed")] 
        public double Speed { get; set; }
        
        [JsonProperty(PropertyName = "cadence")]
        public double Cadence { get; set; }
        
        [JsonProperty(PropertyName = "power")]
        public double Power { get; set; }
        
        [JsonProperty(PropertyName = "heartRate")]
        public double HeartRate { get; set; }

        public override bool Equals(object obj)
        {
            // Doubles are compared with ==, so values must match exactly; 120.0 and 120.0000001
            // are unequal.
            return obj is AppTrainingSessionSummaryAvarageData data &&
                   Speed == data.Speed &&
                   Cadence == data.Cadence &&
                   Power == data.Power &&
                   HeartRate == data.HeartRate;
        }

        public override int GetHashCode()
        {
            // Each step multiplies by the constant before adding the next field, so the order of
            // fields changes the result. A field added to Equals should also be added here.
            int hashCode = 99094651;
            hashCode = hashCode * -1521134295 + Speed.GetHashCode();
            hashCode = hashCode * -1521134295 + Cadence.GetHashCode();
            hashCode = hashCode * -1521134295 + Power.GetHashCode();
            hashCode = hashCode * -1521134295 + HeartRate.GetHashCode();
            return hashCode;
        }
    }
    
    public class AppTrainingSessionSummaryCareerPointsData
    {
        [JsonProperty(PropertyName = "ride")] 
        public int Ride { get; set; }
        
        [JsonProperty(PropertyName = "bonus")]
        public int Bonus { get; set; }

        public override bool Equals(object obj)
        {
            return obj is AppTrainingSessionSummaryCareerPointsData data &&
                   Ride == data.Ride &&
                   Bonus == data.Bonus;
        }

        public override int GetHashCode()
        {
            int hashCode = 163731435;
            hashCode = hashCode * -1521134295 + Ride.GetHashCode();
            hashCode = hashCode * -1521134295 + Bonus.GetHashCode();
            return hashCode;
        }
    }
    
    public class AppTrainingSessionSummaryTotalData
    {
        [JsonProperty(PropertyName = "time")] 
        public double Time { get; set; }

        [JsonProperty(PropertyName = "distance")]
        public double Distance { get; set; }

        public override bool Equals(object obj)
        {
            // Time and distance must both match exactly, so two sessions with the same distance
            // but different times are unequal.
            return obj is AppTrainingSessionSummaryTotalData data &&
                   Time == data.Time &&
                   Distance == data.Distance;
        }
        
        public override int GetHashCode()
        {
            int hashCode = -125093594;
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            hashCode = hashCode * -1521134295 + Distance.GetHashCode();
            return hashCode;
        }
    }
}
