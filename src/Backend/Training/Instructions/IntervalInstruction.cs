/*
 * An instruction with no trigger value of its own; IntervalChecker times it from the previous one.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class IntervalInstruction : Instruction
    {
        public IntervalInstruction(string text) :
            base(text)
        {
        }

        public IntervalInstruction(string text, TimeSpan duration) :
            base(text, duration)
        {
        }
    }
}
