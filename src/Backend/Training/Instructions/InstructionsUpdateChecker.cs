/*
 * Base for checkers that step through a non-empty instruction list. They invoke ShowInstruction
 * with each instruction and its index, and fire LastInstructionDisplayed once the index reaches
 * the end. Subclasses decide in Update when the next instruction is due.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Instructions
{
    public abstract class InstructionsUpdateChecker
    {
        public abstract void Update();

        public Action<Instruction, int> ShowInstruction { get; private set; }

        protected readonly ITraining training;
        protected readonly List<Instruction> instructions;

        protected int currentInstructionIndex;

        protected bool lastInstructionDisplayed;

        public Action LastInstructionDisplayed {
            get;
            set;
        }
        
        public InstructionsUpdateChecker(List<Instruction> instructions, ITraining training, Action<Instruction, int> showInstruction)
        {
            // An empty list is also rejected with ArgumentNullException, not only null.
            if (instructions.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(instructions));
            }

            this.instructions = instructions;

            this.training = training ?? throw new ArgumentNullException(nameof(training));

            this.ShowInstruction = showInstruction ?? throw new ArgumentNullException(nameof(showInstruction));
        }

        protected bool CheckLastInstructionDisplayed()
        {
            // Subclasses call this right after incrementing the index and skip Update once it is
            // true, so the callback fires once.
            lastInstructionDisplayed = currentInstructionIndex == instructions.Count;

            if (lastInstructionDisplayed)
            {
                LastInstructionDisplayed?.Invoke();
            }

            return lastInstructionDisplayed;
        }
    }
}
