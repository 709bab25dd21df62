/*
 * Base for training instructions: the text plus how long it stays displayed, 15 seconds unless a
 * duration is passed.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public abstract class Instruction
    {
        /// <summary>
        /// Used by the text-only constructor of each shown subclass.
        /// </summary>
        protected static readonly TimeSpan DefaultDisplayDuration = TimeSpan.FromSeconds(15);

        public string Text { get; protected set; }

        public TimeSpan DisplayDuration { get; protected set; }

        public Instruction(string text)
        {
            Text = text;
            DisplayDuration = DefaultDisplayDuration;
        }

        public Instruction(string text, TimeSpan duration)
        {
            Text = text;
            DisplayDuration = duration;
        }
    }
}
