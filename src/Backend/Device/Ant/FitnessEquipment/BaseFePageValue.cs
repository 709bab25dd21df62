/*
 * Wraps an ANT+ fitness equipment page. The constructor takes the page id from byte 0, and
 * subclasses call CheckPage to reject a buffer that holds a different page. The two range checks
 * sort a page into the FE data range 0x03..0x2F or the manufacturer range 0xF0..0xFF.
 */
using System;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public abstract class BaseFePageValue : BaseAntPlusPageValue
    {
        private const byte FirstFeDataPage = 0x03;
        private const byte LastFeDataPage = 0x2F;

        private const byte FirstManufacturerSpecificDataPage = 0xF0;
        private const byte LastManufacturerSpecificDataPage = 0xFF;

        protected BaseFePageValue(byte[] data) : base(AntDeviceType.FitnessEquipment, data)
        {
            Page = ParsePageType(data[0]);
        }
        
        /// <summary>
        /// This is a plain cast, so any byte is accepted, including one with no named FePage
        /// member.
        /// </summary>
        public static FePage ParsePageType(byte b) => (FePage) b;

        public FePage Page { get; }
        
        protected void CheckPage(FePage page)
        {
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        public bool IsDataPage()
        {
            return VTMath.InBounds((byte) Page, FirstFeDataPage, LastFeDataPage);
        }
        public bool IsManufacturerSpecificPage()
        {
            return VTMath.InBounds((byte) Page, FirstManufacturerSpecificDataPage, LastManufacturerSpecificDataPage);
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
