namespace Sydenor.UI.Training.Dialog.RideNext
{
    /// <summary>
    /// Variant of the ride-next dialog, selecting just-ride or instant-ride content.
    /// </summary>
    public enum RideNextDialogType
    {
        RideNextDialogJustRide,
        RideNextDialogInstantRide,

        /// <summary>
        /// The dialog shown after a ride outside an instant group ride: the just-ride variant.
        /// </summary>
        Default = RideNextDialogJustRide,

        /// <summary>
        /// The dialog shown after an instant group ride: the instant-ride variant.
        /// </summary>
        InstantGroupRide = RideNextDialogInstantRide
    }
}
