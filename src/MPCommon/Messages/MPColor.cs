/*
 * Holds an RGB colour as three immutable bytes for multiplayer messages. It is written and read
 * with LiteNetLib in R, G, B order. Both directions accept a version that they do not use.
 */
using System;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// An RGB colour sent as three bytes.
    /// </summary>
    public struct MPColor : IEquatable<MPColor>
    {
        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Reads the three bytes in the order Serialize writes them.
        /// </summary>
        public MPColor(NetDataReader r, uint version)
        {
            R = r.GetByte();
            G = r.GetByte();
            B = r.GetByte();
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(R);
            w.Put(G);
            w.Put(B);
        }

        public bool Equals(MPColor other)
        {
            return R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is MPColor other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Packs the bytes into 24 bits, so (1, 2, 3) hashes to 0x010203 and distinct colours
            // never share a hash.
            return (R << 16) | (G << 8) | B;
        }
    }
}
