/*
 * Shows at most one instruction panel at a time, near the top, and hides it after the
 * instruction's display duration. A new instruction reuses the shown panel, replacing its text and
 * restarting the hide timer, or else builds one through the subclass's CreateInstruction. Awake
 * attaches the InstructionsViewController that feeds instructions in. Layout offers the panel the
 * width minus side offsets and centers it 130 units from the top.
 */
using PeldaRia.UI;
using Sydenor.Backend.Training.Instructions;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
    public abstract class InstructionsViewBase : UIRect
    {
        protected InstructionViewBase displayedInstruction;

        public InstructionsViewController Controller { get; private set; }

        public bool InstructionDisplayed => displayedInstruction != null;
        /// <summary>
        /// Bottom edge of the shown panel, or 0 when none is shown.
        /// </summary>
        public float DisplayedInstructionButton => displayedInstruction == null ? 0 : displayedInstruction.Bottom;

        private const float InstructionMinOffset = 245f;

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<InstructionsViewController>();
        }

        public void ShowInstruction(Backend.Training.Instructions.Instruction instruction)
        {
            if (displayedInstruction != null)
            {
                // The pending hide is cancelled so an earlier timer cannot cut the new text short.
                CancelInvoke(nameof(HideInstruction));
            }
            else
            {
                displayedInstruction = CreateInstruction();
            }

            displayedInstruction.Text = instruction.Text;
            NeedsLayoutChildren = true;

            Invoke(nameof(HideInstruction), (float) instruction.DisplayDuration.TotalSeconds);
        }

        private void HideInstruction()
        {
            if (displayedInstruction == null)
            {
                return;
            }

            Destroy(displayedInstruction.gameObject);
            // Cleared so that the next ShowInstruction creates a fresh panel.
            displayedInstruction = null;
        }

        protected abstract InstructionViewBase CreateInstruction();

        protected virtual float GetInstructionMinOffset() => InstructionMinOffset;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (displayedInstruction == null)
            {
                return;
            }

            // For example, a width of 1000 with the 245 offset offers the panel 510.
            displayedInstruction.TrimSize(Width - 2 * GetInstructionMinOffset());
            displayedInstruction.CenterX = Width / 2;
            displayedInstruction.Top = 130;
        }
    }
}
