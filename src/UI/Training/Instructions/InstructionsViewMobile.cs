/*
 * Mobile instruction area that builds mobile panels and adds the safe left inset to the side
 * offset.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Training.Instructions
{
    public class InstructionsViewMobile : InstructionsViewBase
    {
        protected override InstructionViewBase CreateInstruction() => Create<InstructionViewMobile>(transform);
        
        protected override float GetInstructionMinOffset() => base.GetInstructionMinOffset() + UIUtils.GetSafeLeftOffset();
    }
}
