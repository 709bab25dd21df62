using System;
using System.Linq;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.Tacx;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Tacx;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The decoding rules a ride rests on: trainer pages and FTMS data read from bytes, the
    /// resistance commands written to trainers, and the power computed from cumulative values.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void AntFeTrainerAndGeneralPagesGivePowerCadenceSpeedAndHeartRate()
        {
            // Trainer page 0x19: event 5, 90 rpm, accumulated 0x0102 W, power 0x0FA = 250 W.
            var trainer = (BikeTrainerFePageValue) AntPlusPageFactory.ParsePage(AntDeviceType.FitnessEquipment,
                new byte[] { 0x19, 5, 90, 0x02, 0x01, 0xFA, 0x00, 0x30 });
            Assert.Equal((byte?) 90, trainer.Cadence);
            Assert.Equal(250, trainer.InstantPower);
            Assert.Equal(0x0102, trainer.AccumulatedPower.Value);
            Assert.Equal(FeGeneralStatus.InUse, trainer.GeneralStatus);

            // 0xFFF power marks the page as carrying no power.
            var noPower = new BikeTrainerFePageValue(new byte[] { 0x19, 5, 90, 0, 0, 0xFF, 0x0F, 0x30 });
            Assert.Null(noPower.InstantPower);
            Assert.Null(noPower.AccumulatedPower);

            // General page 0x10: speed 0x2710 * 0.001 = 10 m/s, heart rate 140; 0xFF heart rate is none.
            var general = (GeneralFeDataPageValue) FePageFactory.ParsePage(new byte[] { 0x10, 25, 0, 0, 0x10, 0x27, 140, 0x30 });
            Assert.Equal(10.0, general.Speed.Value, 6);
            Assert.Equal((byte?) 140, general.HeartRate);
            Assert.Null(new GeneralFeDataPageValue(new byte[] { 0x10, 25, 0, 0, 0x10, 0x27, 0xFF, 0x30 }).HeartRate);

            // Stationary bike page 0x15: cadence in byte 5, 12-bit power in byte 6 and low nibble of 7.
            var stationary = new LegacyStationaryBikeFePageValue(new byte[] { 0x15, 0xFF, 0xFF, 0xFF, 0xFF, 80, 0x2C, 0x31 });
            Assert.Equal((byte?) 80, stationary.Cadence);
            Assert.Equal(0x12C, stationary.InstantPower);
        }

        [Fact]
        public void AntHeartRatePageGivesHeartRateWhateverTheToggleBit()
        {
            var page = (BaseHeartRatePageValue) AntPlusPageFactory.ParsePage(AntDeviceType.HeartRate,
                new byte[] { 0x84, 0xFF, 0xFF, 0xFF, 0x00, 0x08, 17, 152 });
            Assert.IsType<CommonHeartRatePage>(page);
            Assert.Equal((byte?) 152, page.HeartRate);
            Assert.Equal(2.0, page.LastBeat, 6);
        }

        [Fact]
        public void AntFeControlPagesCarryTargetPowerSlopeAndWindAndEchoThemBack()
        {
            var environment = DeviceEnvironment.GetInstance();

            // Target power page 0x31 (ERG mode): five reserved bytes, then the power in 0.25 W
            // units, little-endian, in one 8-byte ANT payload.
            Assert.Equal(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03 }, FeFactory.SetPowerPacket(new PowerParams(250)));

            // Track page 0x33: 5 % is (5 + 200) / 0.01 = 20500 = 0x5014; rolling resistance 0.004 / 5e-5 = 80.
            var slope = new TrackParams(new SimModeParameters(0.05, 0.51), environment).ByteData;
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x14, 0x50, 80 }, slope);

            // Wind page 0x32: 0.51 kg/m in 0.01 units, no wind (offset 127), drafting factor 1.00.
            var wind = new WindParams(new SimModeParameters(0.05, 0.51), environment).ByteData;
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 51, 127, 100 }, wind);

            // Command status 0x47 echoing a passed track command gives the slope back.
            var status = (CommandStatusFePageValue) FePageFactory.ParsePage(new byte[] { 0x47, 0x33, 7, 0, 0xFF, 0x14, 0x50, 80 });
            Assert.Equal(CommandStatus.Pass, status.CommandStatus);
            Assert.Equal(0.05, status.TargetTrack.Slope, 6);
            Assert.Equal(new TrackParams(new SimModeParameters(0.05, 0.51), environment), status.TargetTrack);
        }

        [Fact]
        public void TacxFramesFePagesAsChecksummedAntMessages()
        {
            var frame = TacxFactory.SetPowerPacket(new PowerParams(250));
            Assert.Equal(new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03 }, frame.Take(12).ToArray());
            Assert.Equal(frame.Take(12).Aggregate((byte) 0, (sum, b) => (byte) (sum ^ b)), frame[12]);

            var trainerPage = new byte[] { 0x19, 5, 90, 0x02, 0x01, 0xFA, 0x00, 0x30 };
            var received = new byte[] { 0xA4, 0x09, 0x4E, 0x05 }.Concat(trainerPage).ToArray();
            received = received.Concat(new[] { TacxFactory.CheckSum(received) }).ToArray();
            Assert.Equal(250, ((BikeTrainerFePageValue) new TacxValue(received).FePageValue).InstantPower);

            received[12] ^= 0xFF;
            Assert.Throws<ArgumentException>(() => new TacxValue(received));
        }

        [Fact]
        public void FtmsIndoorBikeDataGivesTheFieldsItsFlagsAnnounce()
        {
            // Flags 0x0244: speed present (bit 0 clear), cadence, power, heart rate.
            var data = new byte[] { 0x44, 0x02, 0x10, 0x0E, 0xB4, 0x00, 0xC8, 0x00, 150 };
            var value = new IndoorBikeDataValue(data, Unit.MetersPerSecond);
            Assert.Equal(36.0 / 3.6, value.InstantSpeed.Value, 6);
            Assert.Equal(90.0, value.InstantCadence.Value, 6);
            Assert.Equal(200, value.InstantPower);
            Assert.Equal(150, value.HeartRate);

            // More data set: no speed; average speed skipped before the power.
            var noSpeed = new IndoorBikeDataValue(new byte[] { 0x43, 0x00, 0x10, 0x0E, 0x2C, 0x01 }, Unit.MetersPerSecond);
            Assert.Null(noSpeed.InstantSpeed);
            Assert.Equal(300, noSpeed.InstantPower);

            Assert.Throws<ArgumentException>(() => new IndoorBikeDataValue(new byte[] { 0x40, 0x00, 0x10 }, Unit.MetersPerSecond));
        }

        [Fact]
        public void FtmsCommandsAndFeaturesFollowTheFitnessMachineLayout()
        {
            Assert.Equal(new byte[] { 0x05, 0xFA, 0x00 }, FtmsFactory.SetPowerPacket(new PowerParams(250)));

            // Simulation: no wind, grade 5 % = 500 in 0.01 %, rolling resistance 40 in 0.0001, Cw 51 in 0.01.
            var environment = DeviceEnvironment.GetInstance();
            var slope = FtmsFactory.SetSlopePacket(new SlopeParams(new SimModeParameters(0.05, 0.51), environment));
            Assert.Equal(new byte[] { 0x11, 0x00, 0x00, 0xF4, 0x01, 40, 51 }, slope);

            // Features: cadence and power; targets: power and bike simulation.
            var feature = new FeatureValue(new byte[] { 0x02, 0x40, 0x00, 0x00, 0x08, 0x20, 0x00, 0x00 });
            Assert.True(feature.SupportsPower && feature.SupportsCadence && feature.SupportsTargetPower && feature.SupportsBikeSimulation);
            Assert.False(feature.SupportsHeartRate || feature.SupportsInclination);

            var response = new ControlPointValue(new byte[] { 0x80, 0x05, 0x01 });
            Assert.Equal(ControlPointOpCode.TargetPower, response.RequestCode);
            Assert.Equal(CommandResponseCode.Success, response.ToDeviceCommandResponseCode());
            Assert.Equal(CommandResponseCode.NotSupported, new ControlPointValue(new byte[] { 0x80, 0x11, 0x02 }).ToDeviceCommandResponseCode());
        }

        [Fact]
        public void PowerFromCumulativeValuesHandlesRolloverAndRepeats()
        {
            var accumulated = new AccumulatedPowerComputation();
            Assert.False(accumulated.Process(new AccumulatedPower(255, 65000)));
            // Event count 255 -> 1 is two events; accumulated power 65000 -> 464 rose by 1000 W.
            Assert.True(accumulated.Process(new AccumulatedPower(1, 464)));
            Assert.Equal(500.0, accumulated.Power.Value, 6);
            Assert.False(accumulated.Process(new AccumulatedPower(1, 700)));

            var torque = new WheelTorqueComputation(DeviceEnvironment.GetInstance());
            Assert.False(torque.Process(new WheelTorque(0, 0, 65000, 0)));
            // One event in 1024/2048 s with the torque up by 640/32 Nm: 128 * pi * 640 / 1024 W, and
            // one wheel turn per half second.
            Assert.True(torque.Process(new WheelTorque(1, 1, (ushort) ((65000 + 1024) % 65536), 640)));
            Assert.Equal(128 * Math.PI * 640 / 1024, torque.Power.Value, 6);
            Assert.Equal(DeviceEnvironment.GetInstance().WheelCircumference * 2, torque.Speed.Value, 6);
        }
    }
}
