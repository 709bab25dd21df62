/*
 * Shows instructions in list order as the main rider's route distance reaches each one's
 * threshold, at most one per Update call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    public class DistanceChecker : InstructionsUpdateChecker
    {
        private List<DistanceInstruction> instructions;

        private double showNextInstructionAt;

        public DistanceChecker(List<DistanceInstruction> instructions, RouteTraining training, Action<Instruction, int> showInstruction) : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;
            // The base constructor has already rejected an empty list, so First has an element
            // here.
            this.showNextInstructionAt = this.instructions.First().ShowAtRouteDistance;
        }

        public override void Update()
        {
            if (lastInstructionDisplayed)
            {
                return;
            }

            // Throws InvalidCastException when the training is not a RouteTraining.
            if (((RouteTraining) this.training).MainRider.RouteDistance < showNextInstructionAt)
            {
                return;
            }

            var instruction = instructions[this.currentInstructionIndex];
            
            this.ShowInstruction.Invoke(instruction, this.currentInstructionIndex);

            // Example: with thresholds 100 and 200 and the rider jumping to 250, this call shows
            // the first instruction and the next Update shows the second.
            this.currentInstructionIndex++;

            if (!CheckLastInstructionDisplayed())
            {
                showNextInstructionAt = this.instructions[currentInstructionIndex].ShowAtRouteDistance;
            }
        }
    }
}
