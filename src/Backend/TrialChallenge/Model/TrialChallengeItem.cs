/*
 * Turns a TrialChallengeData container into a read-only task list sorted by Order. Each task is
 * marked completed when its id is in the given set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.TrialChallenge.Model.DataContainer;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeItem : ChallengeItem
    {
        public IReadOnlyList<TrialChallengeTaskItem> Tasks { get; }

        public TrialChallengeItem(
            TrialChallengeData container,
            HashSet<string> completedTrialTasks) : base(container)
        {
            // A null task list gives an empty list rather than null, so callers can iterate
            // without a null check. OrderBy is stable, so tasks with equal Order keep their
            // incoming order.
            Tasks = container.Tasks == null
                ? new List<TrialChallengeTaskItem>().AsReadOnly()
                : container.Tasks
                    .Select(t => new TrialChallengeTaskItem(t))
                    .OrderBy(o => o.Order)
                    .ToList()
                    .AsReadOnly();

            foreach (var item in Tasks)
            {
                // With a null set, every IsCompleted keeps its default of false.
                if (item != null && completedTrialTasks != null)
                {
                    item.IsCompleted = completedTrialTasks.Contains(item.Id);
                }
            }
        }
    }
}
