/*
 * Immutable app-side view of one training plan, built from a TrainingPlanData container in a
 * single constructor pass. It turns raw counts into TimeSpans and wraps tags and the last session
 * in their model types. It also derives an average weekly workload and maps the session state to a
 * TrainingPlanState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;
using Sydenor.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanItem
    {
        public TrainingPlanItem(TrainingPlanData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("TrainingPlanItem cannot be created because container is null.");
            }

            Id = container.Id;
            Name = container.Name;
            Description = container.Description;
            // A missing, invalid or relative URL leaves BackgroundImageUrl null instead of
            // throwing.
            if (Uri.TryCreate(container.BackgroundImageUrl, UriKind.Absolute, out Uri createdUri))
            {
                BackgroundImageUrl = createdUri;
            }

            TotalTrainingUnitsDuration = TimeSpan.FromSeconds(container.TotalDurationSeconds);
            BlocksCount = container.BlocksCount;
            ExpectedPlanDuration = TimeSpan.FromDays(container.ExpectedDurationDays);
            TrainingUnitsCount = container.TrainingUnitsCount;
            // A missing tag array gives an empty read-only list, so Tags is never null.
            Tags = container.Tags == null ? new List<TrainingPlanTag>().AsReadOnly() : 
                container.Tags.Select(t => new TrainingPlanTag(t)).ToList().AsReadOnly();
            LastUserSession = container.LastUserSession != null ? new TrainingPlanSession(container.LastUserSession) : null;
            // Spreads the total duration over the plan's weeks. For example, 36000 s over 14 days
            // is 36000 / 2 = 18000 s, which is 5 hours per week. A zero-day plan gives
            // TimeSpan.Zero, which avoids dividing by zero.
            AverageWorkloadPerWeek = ExpectedPlanDuration.TotalDays != 0 ? TimeSpan.FromSeconds(TotalTrainingUnitsDuration.TotalSeconds / (ExpectedPlanDuration.TotalDays / 7)) : TimeSpan.Zero;
            // This must follow the LastUserSession assignment, because the state is read from that
            // session.
            State = TrainingStateFromSession(LastUserSession);
        }

        public int Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Uri BackgroundImageUrl { get; }
        public TimeSpan TotalTrainingUnitsDuration { get; }
        public int BlocksCount { get; }
        public TimeSpan ExpectedPlanDuration { get; }
        public int TrainingUnitsCount { get; }
        public IReadOnlyList<TrainingPlanTag> Tags { get; }
        public TrainingPlanSession LastUserSession { get; }
        public TrainingPlanState State { get; }
        public TimeSpan AverageWorkloadPerWeek { get; }

        private static TrainingPlanState TrainingStateFromSession(TrainingPlanSession session)
        {
            if (session == null)
            {
                return TrainingPlanState.NotRegistered;   
            }

            // Cancelled sessions count as NotRegistered. Any state outside the three listed
            // throws, which aborts construction of the item.
            return session.State switch
            {
                TrainingPlanSessionState.Active => TrainingPlanState.InProgress,
                TrainingPlanSessionState.Completed => TrainingPlanState.Completed,
                TrainingPlanSessionState.Cancelled => TrainingPlanState.NotRegistered,
                _ => throw new AggregateException("Unknown TrainingPlanSessionState"),
            };
        }
    }
}
