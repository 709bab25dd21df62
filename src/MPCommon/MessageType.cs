using LiteNetLib;

namespace MPCommon
{
    /// <summary>
    /// The first byte of every multiplayer packet: what the rest of the packet holds.
    /// </summary>
    public enum MessageType : byte
    {
        RidersInfo,
        RidersRuntimeData,
        RidersInfoRequest,
        SplitResults,
        SplitResultsRequest
    }

    /// <summary>
    /// Header sizes that decide how many rider records fit in one packet.
    /// </summary>
    public static class PacketHeaderExtensions
    {
        /// <summary>
        /// Bytes the message type adds before the payload.
        /// </summary>
        public static int HeaderSize(this MessageType type)
        {
            return sizeof(byte);
        }

        /// <summary>
        /// Bytes the transport adds to a packet sent this way; unreliable packets carry no
        /// channel header.
        /// </summary>
        public static int UdpHeaderSize(this DeliveryMethod method)
        {
            return method == DeliveryMethod.Unreliable ? NetConstants.HeaderSize : NetConstants.ChanneledHeaderSize;
        }
    }
}
