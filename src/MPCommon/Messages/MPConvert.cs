using System;

namespace MPCommon.Messages
{
    /// <summary>
    /// Packs runtime values into small integers for the wire. The largest value of each type
    /// stands for NaN (a missing value), so NaN survives a round trip; other values are rounded
    /// and clamped to the range below it.
    /// </summary>
    public static class MPConvert
    {
        private const ushort UShortNaN = ushort.MaxValue;
        private const byte ByteNaN = byte.MaxValue;

        public static ushort FloatToUShort(float value)
        {
            if (float.IsNaN(value))
                return UShortNaN;
            return (ushort)Math.Round(Math.Min(Math.Max(value, 0f), UShortNaN - 1));
        }

        public static float UShortToFloat(ushort value)
        {
            return value == UShortNaN ? float.NaN : value;
        }

        public static byte FloatToByte(float value)
        {
            if (float.IsNaN(value))
                return ByteNaN;
            return (byte)Math.Round(Math.Min(Math.Max(value, 0f), ByteNaN - 1));
        }

        public static float ByteToFloat(byte value)
        {
            return value == ByteNaN ? float.NaN : value;
        }
    }
}
