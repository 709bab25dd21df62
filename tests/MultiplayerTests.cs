/*
 * Checks that multiplayer messages written with LiteNetLib's NetDataWriter read back the same at a
 * given protocol version. RoundTrip serialises a message at a version, copies the written bytes
 * into a reader and deserialises a fresh instance at the same version. Each test therefore sees
 * exactly what a peer on that version would receive. Rider builds an identical rider on every
 * call, so a test can make an independent expected value and change only the fields that the wire
 * alters.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;
using MPCommon.Messages;
using Xunit;

namespace Tests
{
    public class MultiplayerTests
    {
        private static T RoundTrip<T>(IMPNetSerializable message, uint version) where T : IMPNetSerializable, new()
        {
            var w = new NetDataWriter();
            message.Serialize(w, version);
            var read = new T();
            // CopyData hands the written bytes to the reader as an array of its own.
            read.Deserialize(new NetDataReader(w.CopyData()), version);
            return read;
        }

        private static RiderInfo Rider() => new RiderInfo
        {
            Id = 42,
            Firstname = "ann",
            Lastname = "lee|x",
            AvatarUrl = "https://cdn.ridehub.example/useravatar/42/avatar_mobile.jpg",
            Ftp = 250,
            Weight = 68,
            Gender = RiderGender.Female,
            Color = new MPColor(1, 2, 3),
            ColorSkin = new MPColor(4, 5, 6),
            JerseyId = 7,
            BikeId = 9,
            CountryCode = "cz",
            Team = "Blue",
            CareerLevelIndex = 3,
            RideMode = MpRideMode.TimeTrial,
            AvatarInfo = new RiderAvatarInfo
            {
                PresetId = "p1",
                Parts = new List<RiderAvatarPartInfo> { new RiderAvatarPartInfo { Category = "helmet", Id = "h2", Color = "red" } }
            }
        };

        [Fact]
        public void RidersInfoReadsBackEqualAtTheCurrentVersion()
        {
            var message = new RidersInfoMessage();
            message.Riders.Add(Rider());

            var read = RoundTrip<RidersInfoMessage>(message, MPCommon.Client.ProtocolVersion);

            var rider = Assert.Single(read.Riders);
            var expected = Rider();
            // Username is never set on the sent rider, yet it arrives built from both names with
            // their first letters upper case, and the country code arrives upper case; every other
            // field must match.
            expected.Username = "AnnLee|X";
            expected.CountryCode = "CZ";
            Assert.Equal(expected, rider);
        }

        [Fact]
        public void AnOldPeerGetsNoNewFieldsAndDefaultsAreFilledIn()
        {
            // At version 2, fields added later are not written. Reading fills in defaults instead:
            // weight 75, a fixed skin colour and the invalid career level index. Username still
            // arrives.
            var read = RoundTrip<RiderInfo>(Rider(), 2);

            Assert.Equal("AnnLee|X", read.Username);
            Assert.Null(read.Firstname);
            Assert.Equal(75, read.Weight);
            Assert.Equal(new MPColor(242, 193, 124), read.ColorSkin);
            Assert.Null(read.CountryCode);
            Assert.Equal(RiderInfo.InvalidCareerLevelIndex, read.CareerLevelIndex);
        }

        [Fact]
        public void RuntimeDataKeepsAMissingCadenceAndRoundsSpeedToATenth()
        {
            // A NaN cadence marks a missing reading and must survive the trip.
            var data = new RiderRuntimeData { Id = 1, Status = RiderStatus.Running, Distance = 1234.5f, Speed = 36.04f, Power = 251.6f, Cadence = float.NaN };

            var read = RoundTrip<RiderRuntimeData>(data, MPCommon.Client.ProtocolVersion);

            Assert.Equal(RiderStatus.Running, read.Status);
            // 36.04 comes back as 36.0 and a power of 251.6 as 252, so speed travels to a tenth
            // and power as a whole number.
            Assert.Equal(36.0f, read.Speed, 3);
            Assert.Equal(252f, read.Power);
            Assert.True(float.IsNaN(read.Cadence));
            Assert.True(read.HasValidData);
        }
    }
}
