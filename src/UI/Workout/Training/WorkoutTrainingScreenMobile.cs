/*
 * Supplies the mobile instructions view for the training screen and throws if one already exists,
 * so the screen never holds two.
 */
using Sydenor.UI.Training.Instructions;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutTrainingScreenMobile : WorkoutTrainingScreenBase
    {
        public override void InitInstructionsView()
        {
            if (InstructionsView != null)
            {
                throw new System.Exception("InstructionsView already created, only one allowed on the screen");
            }

            InstructionsView = UIRect.Create<InstructionsViewMobile>(transform);
        }
    }
}
