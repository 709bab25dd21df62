/*
 * One-byte control point codes. Response is 0x01 and the requests run from 0x40 to 0x4A, each set
 * explicitly, so member order does not affect the values.
 */
namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public enum ControlPointOpCode : byte
    {
        Response = 0x01,
        SetResistanceMode = 0x40,
        SetStandardMode = 0x41,
        SetErgMode = 0x42,
        SetSimMode = 0x43,
        SetCrr = 0x44,
        SetCw = 0x45,
        SetGrade = 0x46,
        SetWindSpeed = 0x47,
        SetWheelCircumference = 0x48,
        InitSpinDown = 0x49,
        ReadMode = 0x4A
    }
}
