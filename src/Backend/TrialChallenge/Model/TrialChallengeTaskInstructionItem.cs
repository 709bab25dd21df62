/*
 * Converts one instruction container into two forms built from the same text and duration: a
 * time-based instruction and a distance-based one.
 */
using System;

using Sydenor.Backend.Training.Instructions;

using Sydenor.Backend.TrialChallenge.Model.DataContainer;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeTaskInstructionItem
    {
        public TimeInstruction TimeInstruction { get; }
        public DistanceInstruction DistanceInstruction { get; }

        public TrialChallengeTaskInstructionItem(TrialChallengeTaskInstructionData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("TrialChallengeTaskInstructionItem cannot be created because container is null.");
            }

            var showAt = container.ShowAt;
            var showForSeconds = container.ShowForSeconds;
            var text = container.Text;

            var showFor = TimeSpan.FromSeconds(showForSeconds);

            TimeInstruction = new TimeInstruction(text, TimeSpan.FromSeconds(showAt), showFor);
            // ShowAt is passed here as the raw double but as seconds in the time form. For
            // example, a showFrom of 30 becomes a TimeSpan of 30 seconds above and plain 30 here,
            // while both forms share the same showFor duration.
            DistanceInstruction = new DistanceInstruction(text, showAt, showFor);
        }
    }
}
