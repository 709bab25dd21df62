/*
 * Y grid line styles: dashed, or dashed fading out right or left.
 */
namespace Sydenor.UI.Workout.Chart.Grids
{
    public enum GridYStyle
    {
        Dashed,
        DashedFadeOutRight,
        DashedFadeOutLeft
    }
}
