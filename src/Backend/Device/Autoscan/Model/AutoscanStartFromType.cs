namespace Sydenor.Backend.Device.Autoscan.Model
{
    /// <summary>
    /// Where in the app an automatic scan was started.
    /// </summary>
    public enum AutoscanStartFromType
    {
        Onboarding,
        ConnectSensor,
        StartTraining,
        TourStartTraining,
        Tutorial
    }
}
