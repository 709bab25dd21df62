/*
 * Shows instructions one after another on training time, leaving each one's display duration plus
 * a fixed gap before the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    public class IntervalChecker : InstructionsUpdateChecker
    {
        private readonly TimeSpan intervalBetweenInstructions;

        private List<IntervalInstruction> instructions;

        private TimeSpan showNextInstructionAt = TimeSpan.MinValue;
        
        public IntervalChecker(List<IntervalInstruction> instructions, ITraining training, Action<Instruction, int> showInstruction, TimeSpan intervalBetweenInstructions = default, TimeSpan firstInstructionDelay = default) : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;

            // TimeSpan.Zero equals default, so a zero gap cannot be requested; it becomes 10
            // seconds.
            this.intervalBetweenInstructions = intervalBetweenInstructions == default
                ? TimeSpan.FromSeconds(10)
                : intervalBetweenInstructions;

            // With no delay, the first instruction is due from training time zero.
            showNextInstructionAt = TimeSpan.Zero + firstInstructionDelay;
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

            var instruction = this.instructions[this.currentInstructionIndex];

            this.ShowInstruction.Invoke(instruction, this.currentInstructionIndex);

            this.currentInstructionIndex++;

            // Example: an instruction shown at time 30 with a 15 second display and the default 10
            // second gap makes the next one due at 55.
            showNextInstructionAt = TimeSpan.FromSeconds(this.training.Time + instruction.DisplayDuration.TotalSeconds + intervalBetweenInstructions.TotalSeconds);
            
            CheckLastInstructionDisplayed();
        }
    }
}
