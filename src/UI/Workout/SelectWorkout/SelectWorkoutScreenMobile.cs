/*
 * Mobile version of the screen; it adds nothing to the base class.
 */
namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SelectWorkoutScreenMobile : SelectWorkoutScreenBase
    {
    }
}
