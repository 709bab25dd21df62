/*
 * An instruction due at a fixed training time; its duration defaults to the base class's 15
 * seconds when not given.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class TimeInstruction : Instruction
    {
        /// <summary>
        /// TimeChecker compares its TotalSeconds with the training's Time.
        /// </summary>
        public TimeSpan ShowAtTrainingTime { get; private set; }

        public TimeInstruction(string text, TimeSpan showAtTrainingTime) :
            base(text)
        {
            this.ShowAtTrainingTime = showAtTrainingTime;
        }

        public TimeInstruction(string text, TimeSpan showAtTrainingTime, TimeSpan duration) :
            base(text, duration)
        {
            this.ShowAtTrainingTime = showAtTrainingTime;
        }
    }
}
