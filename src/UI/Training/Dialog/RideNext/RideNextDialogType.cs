namespace Sydenor.UI.Training.Dialog.RideNext
{
    /// <summary>
    /// Variant of the ride-next dialog, selecting just-ride or instant-ride content.
    /// </summary>
    public enum RideNextDialogType
    {
        RideNextDialogJustRide,
        RideNextDialogInstantRide
    }
}
