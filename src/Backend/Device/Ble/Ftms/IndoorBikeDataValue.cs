using System;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Indoor bike data: 16-bit flags, then the fields the flags announce, in this order and all
    /// little-endian: instantaneous speed (uint16, 0.01 km/h, present when bit 0 is clear), average
    /// speed (uint16), instantaneous cadence (uint16, 0.5 rpm), average cadence (uint16), total
    /// distance (uint24, m), resistance level (sint16), instantaneous power (sint16, W), average
    /// power (sint16), expended energy (uint16 + uint16 + uint8), heart rate (uint8, bpm),
    /// metabolic equivalent (uint8), elapsed time (uint16, s) and remaining time (uint16, s).
    /// </summary>
    public class IndoorBikeDataValue : SuccessOnlyCharacteristicValue
    {
        public IndoorBikeDataValue(byte[] data, Unit speedUnit) : base(BleApi.Characteristics.IndoorBikeData, data)
        {
            if (data == null || data.Length < 2)
            {
                throw new ArgumentException($"Indoor bike data needs at least 2 bytes, got {data?.Length ?? 0}", nameof(data));
            }

            var flags = (IndoorBikeDataFlag) BitConverter.ToUInt16(data, 0);
            var reader = new Reader(data, 2);

            if (!flags.HasFlag(IndoorBikeDataFlag.MoreData))
            {
                InstantSpeed = UnitConverter.ConvertSpeed(reader.UInt16() * 0.01, Unit.KilometersPerHour, speedUnit);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.AverageSpeed))
            {
                reader.Skip(2);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.InstantCadence))
            {
                InstantCadence = reader.UInt16() * 0.5;
            }

            if (flags.HasFlag(IndoorBikeDataFlag.AverageCadence))
            {
                reader.Skip(2);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.TotalDistance))
            {
                reader.Skip(3);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.ResistanceLevel))
            {
                reader.Skip(2);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.InstantPower))
            {
                InstantPower = reader.Int16();
            }

            if (flags.HasFlag(IndoorBikeDataFlag.AveragePower))
            {
                reader.Skip(2);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.ExpendedEnergy))
            {
                reader.Skip(5);
            }

            if (flags.HasFlag(IndoorBikeDataFlag.HeartRate))
            {
                HeartRate = reader.UInt8();
            }
        }

        /// <summary>
        /// In the unit given to the constructor.
        /// </summary>
        public double? InstantSpeed { get; }

        /// <summary>
        /// Revolutions per minute.
        /// </summary>
        public double? InstantCadence { get; }

        /// <summary>
        /// Watts.
        /// </summary>
        public int? InstantPower { get; }

        /// <summary>
        /// Beats per minute.
        /// </summary>
        public int? HeartRate { get; }

        /// <summary>
        /// Reads little-endian fields one after another; running past the end throws
        /// ArgumentException.
        /// </summary>
        private class Reader
        {
            private readonly byte[] data;
            private int position;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                this.position = position;
            }

            public void Skip(int count)
            {
                Take(count);
            }

            public byte UInt8() => data[Take(1)];

            public ushort UInt16() => BitConverter.ToUInt16(data, Take(2));

            public short Int16() => BitConverter.ToInt16(data, Take(2));

            private int Take(int count)
            {
                if (position + count > data.Length)
                {
                    throw new ArgumentException($"Indoor bike data ends at byte {data.Length}, field needs bytes {position}-{position + count - 1}");
                }

                var start = position;
                position += count;
                return start;
            }
        }
    }
}
