/*
 * Sizes rider runtime-data packets against the MTU. Each rider record takes 18 bytes after the
 * unreliable UDP header and the message header. UpdateLowRatePeriod works out how many records fit
 * in one packet and how many packets the riders beyond the high-rate ones need. HighRatePeriod
 * stays at 1.
 */
using System;
using LiteNetLib;
using MPCommon;
using MPCommon.Messages;

namespace Sydenor.Backend.Network
{
    public class NetworkRuntimeDataUpdatePeriod
    {
        public const int HighRatePacketCount = 5;

        private const int DefaultHighRatePeriod = 1;
        private const int RuntimeDataSize = 18;

        public NetworkRuntimeDataUpdatePeriod()
        {
            RuntimeDataPacketHeaderSize =
                DeliveryMethod.Unreliable.UdpHeaderSize() + MessageType.RidersRuntimeData.HeaderSize();
            HighRatePeriod = DefaultHighRatePeriod;
        }

        private int RuntimeDataPacketHeaderSize { get; }

        public int HighRatePeriod { get; }

        public int LowRatePeriod { get; private set; }

        public int DataCountPerPacket { get; private set; }

        public void UpdateLowRatePeriod(int mtuSize, int ridersCount, int highRatePacketCount)
        {
            // mtuSize must leave room for at least one record after the headers; otherwise this is
            // 0 and the next division throws.
            var dataCountPerPacket = (mtuSize - RuntimeDataPacketHeaderSize) / RuntimeDataSize;
            // Riders left after the high-rate packets, divided by records per packet and rounded
            // up, with at least 1. With 66 per packet, 5 high-rate packets and 400 riders:
            // (400-330+65)/66 = 2.
            LowRatePeriod =
                Math.Max(
                    ((ridersCount - highRatePacketCount * dataCountPerPacket) + dataCountPerPacket - 1) /
                    dataCountPerPacket, 1);
            // With fewer riders than the high-rate packets hold, say 100 with 66 per packet, the
            // numerator is -165, which gives -2, and the period is clamped to 1.
            DataCountPerPacket = dataCountPerPacket;
        }
    }
}
