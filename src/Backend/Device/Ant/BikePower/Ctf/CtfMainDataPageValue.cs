/*
 * Wraps a bike power page whose byte 0 must be 0x20 and rejects any other page in the constructor.
 * It decodes no fields of its own and always reports a successful command response.
 */
using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// Crank torque frequency main data page (0x20) of SRM-style power meters.
    /// </summary>
    public class CtfMainDataPageValue : BasePageValue
    {
        public CtfMainDataPageValue(byte[] data) : base(AntDeviceType.BikePower, data)
        {
            if ((BikePowerPage) data[0] != BikePowerPage.CtfMainDataPage0X20)
            {
                // The page byte is printed as two hex digits, for example 10 for page 0x10.
                throw new ArgumentException($"Mismatching page reader used, page: {data[0]:X2}, should be: {BikePowerPage.CtfMainDataPage0X20}");
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
