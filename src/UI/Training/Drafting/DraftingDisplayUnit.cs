/*
 * Drafting shown as Percent, the zero default, or Watt.
 */
namespace Sydenor.UI.Training.Drafting
{
    public enum DraftingDisplayUnit
    {
        Percent,
        Watt
    }
}
