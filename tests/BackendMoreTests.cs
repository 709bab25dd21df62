using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Xunit;

namespace Sydenor.Tests
{
    public class BackendMoreTests
    {
        /// <summary>
        /// ERG mode rests on the FE-C target power page: page 0x31, five reserved bytes, then the
        /// power in 0.25 W units, little-endian, in one 8-byte ANT payload.
        /// </summary>
        [Fact]
        public void TargetPowerPacketIsTheFecPage()
        {
            byte[] packet = FeFactory.SetPowerPacket(new PowerParams(250));

            Assert.Equal(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03 }, packet);
        }
    }
}
