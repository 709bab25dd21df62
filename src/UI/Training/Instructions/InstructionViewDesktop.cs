/*
 * Desktop instruction panel with a fixed maximum width of 876.
 */
namespace Sydenor.UI.Training.Instructions
{
    public class InstructionViewDesktop : InstructionViewBase
    {
        private const float MaxInstructionWidth = 876;
                
        protected override float GetMaxWidth ()
        {
            return MaxInstructionWidth;
        }
    }
}
