/*
 * Sensor mounting places with implicit values from Other (0) to ChainRing (16); the declaration
 * order fixes each number.
 */
namespace Sydenor.Backend.Device.Ble
{
    public enum SensorLocation
    {
        Other = 0,
        TopOfShoe,
        InShoe,
        Hip,
        FrontWheel,
        LeftCrank,
        RightCrank,
        LeftPedal,
        RightPedal,
        FrontHub,
        RearDropout,
        Chainstay,
        RearWheel,
        RearHub,
        Chest,
        Spider,
        ChainRing
    }
}
