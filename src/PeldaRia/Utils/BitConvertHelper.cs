/*
 * Reads 8, 12, 16, 24 and 32-bit integers from byte arrays, splits bytes into 4-bit halves, and
 * reverses byte order.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PeldaRia.Utils
{
    public static class BitConvertHelper
    {
        /// <summary>
        /// Keeps the low 4 bits, so 0xA7 gives 0x7; Msn gives 0xA for the same byte.
        /// </summary>
        public static byte Lsn(byte b)
        {
            return (byte)(b & 0xF);
        }

        public static byte Lsn(byte[] bytes, int index)
        {
            return Lsn(bytes[index]);
        }

        public static byte Msn(byte b)
        {
            return (byte)((b & 0xF0) >> 4);
        }

        public static byte Msn(byte[] bytes, int index)
        {
            return Msn(bytes[index]);
        }

        public static byte ToUInt8(this byte[] bytes, int index)
        {
            return bytes[index];
        }
        
        /// <summary>
        /// Takes the low byte plus the low 4 bits of the next byte as bits 8 to 11, so [0x34, 0xA2]
        /// gives 0x234. Called at index together with ToUInt12_2 at index + 1, the pair reads two
        /// 12-bit values packed in three bytes.
        /// </summary>
        public static ushort ToUInt12(byte[] bytes, int index)
        {
            return (ushort)(bytes[index] + (Lsn(bytes[index + 1]) << 8));
        }
        
        /// <summary>
        /// Takes the high 4 bits of bytes[index] as bits 0 to 3 and puts the next byte above them,
        /// so [0xA2, 0x34] gives 0x34A.
        /// </summary>
        public static ushort ToUInt12_2(byte[] bytes, int index)
        {
            return (ushort)(Msn(bytes[index]) + (bytes[index + 1] << 4));
        }

        public static ushort ToUInt16(byte[] bytes, int startIndex)
        {
            return BitConverter.ToUInt16(bytes, startIndex);
        }

        /// <summary>
        /// Always little-endian, whatever the platform, while the reads built on BitConverter
        /// follow the machine's byte order.
        /// </summary>
        public static uint ToUInt24(byte[] bytes, int startIndex)
        {
            return bytes[startIndex] | (uint)(bytes[startIndex + 1] << 8) | (uint)(bytes[startIndex + 2] << 16);
        }

        public static uint ToUInt32(byte[] bytes, int startIndex)
        {
            return BitConverter.ToUInt32(bytes, startIndex);
        }

        public static byte[] FromUInt32(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        public static short ToInt16(byte[] bytes, int startIndex)
        {
            return BitConverter.ToInt16(bytes, startIndex);
        }

        public static ushort SwapBytes([SuppressMessage("ReSharper", "ArrangeRedundantParentheses")] ushort x)
        {
            return (ushort)((x >> 8) | (x << 8));
        }

        /// <summary>
        /// For example, 0x11223344 becomes 0x33441122 after the half swap and 0x44332211 at the
        /// end.
        /// </summary>
        public static uint SwapBytes([SuppressMessage("ReSharper", "ArrangeRedundantParentheses")] uint x)
        {
            // swap adjacent 16-bit blocks
            x = (x >> 16 | x << 16);
            // swap adjacent 8-bit blocks
            return ((x & 0xFF00FF00) >> 8) | ((x & 0x00FF00FF) << 8);
        }

    }
}
