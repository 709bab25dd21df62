/*
 * Parses a 13-byte notification from the Tacx FE-C read characteristic. It checks the leading sync
 * byte and the trailing checksum, keeps the 8 page bytes at offsets 4 to 11, and hands them to
 * FePageFactory to decode.
 */
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Tacx;
using PeldaRia.Utils;
using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.Tacx
{
    public class TacxValue : SuccessOnlyCharacteristicValue
    {
        private const byte SyncByte = 0xA4;
        public TacxValue(byte[] data)
            : base(BleApi.Characteristics.TacxFecRead, data)
        {
            if (data == null || data.Length != 13 || data[0] != SyncByte)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            // The checksum is computed over bytes 0 to 11 and compared with byte 12.
            if (data[12] != TacxFactory.CheckSum(data.Take(12).ToArray()))
            {
                throw new ArgumentException("Invalid checksum for " + Id.ToLogString() + " " + data.ToHexString() + ".", nameof(data));
            }

            PageData = data.Skip(4).Take(8).ToArray();

            // The decoded page may be null; the service ignores such values.
            FePageValue = FePageFactory.ParsePage(PageData);
        }

        public byte[] PageData { get; }

        public BaseAntPlusPageValue FePageValue { get; }
    }
}
