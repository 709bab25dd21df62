/*
 * Where a heart rate sensor sits, with implicit values from Other (0) to Foot (6).
 */
namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public enum BodySensorLocation
    {
        Other = 0,
        Chest,
        Wrist,
        Finger,
        Hand, 
        EarLobe, 
        Foot
    }
}
