/*
 * Desktop instruction area that builds desktop-sized panels under its own transform.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Training.Instructions
{
    public class InstructionsViewDesktop : InstructionsViewBase
    {
        protected override InstructionViewBase CreateInstruction() => Create<InstructionViewDesktop>(transform);
    }
}
