/*
 * Decodes the FE capabilities page into a flag byte and an optional maximum resistance in newtons.
 */
using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class FeCapabilitiesPageValue : BaseFePageValue
    {
        private const ushort InvalidResistanceValue = 0xFFFF;
        
        public FeCapabilitiesFlags Capabilities { get; }
        
        public int? MaxResistanceNewtons { get; }
        
        public FeCapabilitiesPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.FeCapabilitiesPage0X36);

            // BitConverter reads bytes 5 and 6 in the machine's byte order. A value of 0xFFFF
            // leaves MaxResistanceNewtons null.
            var maxRes = BitConverter.ToUInt16(data, 5);
            if (maxRes != InvalidResistanceValue)
            {
                MaxResistanceNewtons = maxRes;
            }
            Capabilities = (FeCapabilitiesFlags) data[7];
        }
    }
}
