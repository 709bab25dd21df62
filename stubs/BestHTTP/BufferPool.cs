// Stand-in for BestHTTP.PlatformSupport.Memory: pooled byte buffers (over the shared ArrayPool)
// and the segment type that hands a part of one around.
using System.Buffers;

namespace BestHTTP.PlatformSupport.Memory
{
    /// <summary>
    /// A part of a byte array: Count bytes starting at Offset.
    /// </summary>
    public readonly struct BufferSegment
    {
        public BufferSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }

        public byte[] Data { get; }
        public int Offset { get; }
        public int Count { get; }
    }

    /// <summary>
    /// Lends byte arrays out and takes them back, so message buffers are reused.
    /// </summary>
    public static class BufferPool
    {
        /// <summary>
        /// Returns a pooled array of at least size bytes; it may be larger than asked for.
        /// </summary>
        public static byte[] Get(long size, bool canBeLarger)
        {
            return ArrayPool<byte>.Shared.Rent((int)size);
        }

        /// <summary>
        /// Gives an array from Get back to the pool.
        /// </summary>
        public static void Release(byte[] buffer)
        {
            if (buffer != null)
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
    }
}
