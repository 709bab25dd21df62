/*
 * Base for FE data pages. It rejects any page outside the data range and keeps the status nibble
 * read from byte 7, exposing its low three bits as GeneralStatus and one flag as LapToggle.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public abstract class FeDataPageValue : BaseFePageValue
    {
        private readonly FeGeneralStatusBits generalStatusBits;

        protected FeDataPageValue(byte[] data) : base(data)
        {
            if (!IsDataPage())
            {
                throw new ArgumentException($"Data {data.ToHexString()} are not from FE Data Page");
            }
            this.generalStatusBits = (FeGeneralStatusBits) BitConvertHelper.Msn(data, 7);
        }

        /// <summary>
        /// The mask keeps the three lowest bits; for example, bits 0x0B give status 0x03.
        /// </summary>
        public FeGeneralStatus GeneralStatus => (FeGeneralStatus) (byte) ((byte) generalStatusBits & 0x07);
        public bool LapToggle => generalStatusBits.HasFlag(FeGeneralStatusBits.LapToggle);
    }
}
