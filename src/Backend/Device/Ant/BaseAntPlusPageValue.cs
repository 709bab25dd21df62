using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// A page whose number in byte 0 may be one of the ANT+ common pages.
    /// </summary>
    public abstract class BaseAntPlusPageValue : BasePageValue
    {
        protected BaseAntPlusPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
            Page = (AntPlusCommonPage) data[0];
        }

        public AntPlusCommonPage Page { get; }

        /// <summary>
        /// Throws when the data belongs to another common page.
        /// </summary>
        protected void CheckPage(AntPlusCommonPage page)
        {
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
