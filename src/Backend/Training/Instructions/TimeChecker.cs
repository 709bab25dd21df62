/*
 * Shows instructions in list order once training time, in seconds, reaches each one's
 * ShowAtTrainingTime, at most one per Update call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    public class TimeChecker : InstructionsUpdateChecker
    {
        private List<TimeInstruction> instructions;

        private TimeSpan showNextInstructionAt;

        public TimeChecker(List<TimeInstruction> instructions, ITraining training, Action<Instruction, int> showInstruction) : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;

            // The base constructor has already rejected an empty list, so First has an element
            // here.
            showNextInstructionAt = this.instructions.First().ShowAtTrainingTime;
        }

        public override void Update()
        {
            if (lastInstructionDisplayed)
            {
                return;
            }

            if (training.Time < showNextInstructionAt.TotalSeconds)
            {
                return;
            }

            var instruction = instructions[this.currentInstructionIndex];

            this.ShowInstruction.Invoke(instruction, this.currentInstructionIndex);

            this.currentInstructionIndex++;

            // Thresholds are not sorted, so an entry whose time has already passed shows on the
            // next Update call.
            if (!CheckLastInstructionDisplayed())
            {
                showNextInstructionAt = this.instructions[currentInstructionIndex].ShowAtTrainingTime;
            }
        }
    }
}
