/*
 * Mobile instruction panel whose 756 maximum width shrinks by twice the safe left offset, keeping
 * it clear of screen insets.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Training.Instructions
{
    public class InstructionViewMobile : InstructionViewBase
    {
        private const float MaxInstructionWidth = 756;
                
        protected override float GetMaxWidth ()
        {
            return MaxInstructionWidth - 2 * UIUtils.GetSafeLeftOffset();
        }
    }
}
