/*
 * Trainer feature kinds: ResistanceLevel or WheelSize.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public enum TrainerFeatureType
    {
        ResistanceLevel,
        WheelSize
    }
}
