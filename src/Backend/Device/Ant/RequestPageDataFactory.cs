using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.Speed;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Builds the ANT+ request data page (0x46) asking a sensor to send one page: no slave serial,
    /// no descriptors, four transmissions without acknowledgement, the page number in byte 6 and
    /// the "data page" command type in byte 7.
    /// </summary>
    public static class RequestPageDataFactory
    {
        private const byte TransmitTimes = 0x04;
        private const byte RequestDataPageCommand = 0x01;

        public static byte[] RequestPage(FePage page) => Build((byte) page);

        public static byte[] RequestPage(HeartRatePage page) => Build((byte) page);

        public static byte[] RequestPage(SpeedPage page) => Build((byte) page);

        private static byte[] Build(byte page)
        {
            return new byte[]
            {
                (byte) AntPlusCommonPage.RequestDataPage0X46, 0xFF, 0xFF, 0xFF, 0xFF, TransmitTimes, page, RequestDataPageCommand
            };
        }
    }
}
