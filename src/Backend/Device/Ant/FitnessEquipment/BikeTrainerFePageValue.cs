/*
 * Decodes the trainer-bike data page into cadence, instantaneous power, an accumulated power
 * sample and trainer flags, and turns sentinel raw values into nulls.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class BikeTrainerFePageValue : FeDataPageValue
    {
        private const int InvalidRawPower = 0xFFF;
        
        public FeTrainerFlagsBits TrainerFlagsBits { get; }
        public byte? Cadence { get; }
        public int? InstantPower { get; }
        public AccumulatedPower AccumulatedPower { get; }
        
        public BikeTrainerFePageValue(byte[] data) : base (data)
        {
            CheckPage(FePage.SpecificTrainerBikePage0X19);

            var eventCount = BitConvertHelper.ToUInt8(data, 1);
            var cadenceRaw = BitConvertHelper.ToUInt8(data, 2);
            // A raw value of 0xFF means there is no cadence, so the property stays null.
            Cadence = cadenceRaw != 0xFF ? (byte?) cadenceRaw : null;
            
            var accPower = BitConvertHelper.ToUInt16(data, 3);
            var instantPowerRaw = BitConvertHelper.ToUInt12(data, 5);
            // 0xFFF is the all-ones 12-bit value. When it appears, both InstantPower and
            // AccumulatedPower stay null, so the event count and the accumulated sum read above
            // are dropped as well.
            if (instantPowerRaw != InvalidRawPower)
            {
                this.InstantPower = instantPowerRaw;
                this.AccumulatedPower = new AccumulatedPower(eventCount, accPower);
            }

            var virtualFlags = BitConvertHelper.Msn(data, 6);
            TrainerFlagsBits = (FeTrainerFlagsBits)BitConvertHelper.Lsn(data, 7);
        }
    }
}
