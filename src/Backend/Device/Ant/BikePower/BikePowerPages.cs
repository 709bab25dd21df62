using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Page numbers of the ANT+ bike power profile that the app reads.
    /// </summary>
    public enum BikePowerPage : byte
    {
        PowerOnlyMainDataPage0X10 = 0x10,
        WheelTorqueMainDataPage0X11 = 0x11,
        CrankTorqueMainDataPage0X12 = 0x12,
        CtfMainDataPage0X20 = 0x20
    }

    /// <summary>
    /// Base of the bike power main data pages; byte 3 is the instantaneous cadence (0xFF invalid).
    /// </summary>
    public abstract class BaseBikePowerMainDataPageValue : BasePageValue
    {
        private const byte InvalidCadence = 0xFF;

        protected BaseBikePowerMainDataPageValue(BikePowerPage page, byte[] data) : base(AntDeviceType.BikePower, data)
        {
            if ((BikePowerPage) data[0] != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {data[0]:X2}, should be: {page}");
            }

            Cadence = data[3] != InvalidCadence ? (byte?) data[3] : null;
        }

        public byte? Cadence { get; }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }

    /// <summary>
    /// Standard power-only page (0x10).
    /// </summary>
    public class PowerOnlyMainDataPageValue : BaseBikePowerMainDataPageValue
    {
        public PowerOnlyMainDataPageValue(byte[] data) : base(BikePowerPage.PowerOnlyMainDataPage0X10, data)
        {
        }
    }

    /// <summary>
    /// Standard wheel torque page (0x11).
    /// </summary>
    public class WheelTorqueMainDataPageValue : BaseBikePowerMainDataPageValue
    {
        public WheelTorqueMainDataPageValue(byte[] data) : base(BikePowerPage.WheelTorqueMainDataPage0X11, data)
        {
        }
    }

    /// <summary>
    /// Standard crank torque page (0x12).
    /// </summary>
    public class CrankTorqueMainDataPageValue : BaseBikePowerMainDataPageValue
    {
        public CrankTorqueMainDataPageValue(byte[] data) : base(BikePowerPage.CrankTorqueMainDataPage0X12, data)
        {
        }
    }
}
