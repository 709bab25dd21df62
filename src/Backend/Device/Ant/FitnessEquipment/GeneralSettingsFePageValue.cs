namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// General settings page (0x11): cycle length, incline and resistance level, which the app
    /// does not use.
    /// </summary>
    public class GeneralSettingsFePageValue : FeDataPageValue
    {
        public GeneralSettingsFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralSettingsPage0X11);
        }
    }
}
