/*
 * Immutable view of one trial challenge task, copied field by field from its serialization
 * container, plus a settable completion flag. Instruction containers are converted into
 * TrialChallengeTaskInstructionItem objects. TrialChallengeItem and TrialChallengeManager set
 * IsCompleted from the locally stored set of completed task ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sydenor.Backend.LiveSegment.Api.Model;

using Sydenor.Backend.TrialChallenge.Model.DataContainer;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeTaskItem
    {
        public string Id { get; }
        public int Order { get; }
        public int GhostCount { get; }
        public TrialChallengeTaskType TaskType { get; } 
        public int RouteId { get; }
        public int WorkoutId { get; }
        public string ImageUrl { get; }
        public string DetailUrl { get; }
        public LiveSegmentsInfoData LiveSegmentsRawData { get; }
        public IReadOnlyList<TrialChallengeTaskInstructionItem> Instructions { get; }

        /// <summary>
        /// This is the only mutable member and is not read from the payload. It stays false until
        /// the owning item or the manager sets it.
        /// </summary>
        public bool IsCompleted { get; set; }

        public TrialChallengeTaskItem(TrialChallengeTaskData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("TrialChallengeTaskItem cannot be created because container is null.");
            }

            Id = container.Id;
            Order = container.Order;
            GhostCount = container.GhostCount;
            TaskType = container.TaskType;
            RouteId = container.RouteId;
            WorkoutId = container.WorkoutId;
            ImageUrl = container.ImageUrl;
            DetailUrl = container.DetailUrl;
            LiveSegmentsRawData = container.LiveSegmentsRawData;

            // A null instruction list becomes empty. A null entry inside the list makes the
            // instruction constructor throw, which fails construction of the whole task.
            Instructions = container.Instructions == null
                ? new List<TrialChallengeTaskInstructionItem>().AsReadOnly()
                : container.Instructions
                    .Select(i => new TrialChallengeTaskInstructionItem(i))
                    .ToList()
                    .AsReadOnly();
        }
    }
}
