/*
 * Race training built from event data as an event training with the Race activity type and the
 * event's lap count and gun time. It uses the rider's real name when the event is external. It
 * tags activity data with the race type, the event's drafting setting, the event id and the
 * offset-adjusted EventTime, and adds the event id to analytics.
 */
using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RaceTraining : EventTraining
    {
        public RaceTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route, EventData eventData)
            : base(rider, trainingSessionId, route, eventData.Id, eventData.StartTimeUtc, eventData.Laps, ActivityTrainingType.Race)
        {
            OnlineRace = eventData;
            // Whether the main rider shows its real name follows only the event's external flag.
            MainRider.UseRealName = OnlineRace.IsExternal();
        }

        public EventData OnlineRace { get; }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var dataBuilder = base.SetUpActivityDataBuilder();

            if (dataBuilder == null)
            {
                return null;
            }
            
            // Race time is EventTime, so it counts from gun time and not from when this rider
            // pressed start.
            dataBuilder?.SetActivityType(ActivityTrainingType.Race)
                .SetDrafting(OnlineRace.Drafting)
                .SetEventId(OnlineRace.Id)
                .SetRaceTime(EventTime);

            return dataBuilder;
        }
        
        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();
            analyticsData.EventId = OnlineRace?.Id;
            return analyticsData;
        }

        public override AnalyticTrainingType GetAnalyticTrainingType()
        {
            return AnalyticTrainingType.Race;
        }
    }
}
