using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// A multiplayer message part that writes and reads its own fields, in the same order, for the
    /// protocol version agreed with the peer.
    /// </summary>
    public interface IMPNetSerializable
    {
        void Serialize(NetDataWriter w, uint version);
        void Deserialize(NetDataReader r, uint version);
    }
}
