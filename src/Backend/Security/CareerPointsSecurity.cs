/*
 * Computes a 32-bit checksum from start timestamp, points and distance: divide, truncate to uint,
 * invert every bit, then swap the two 16-bit halves.
 */
namespace Sydenor.Backend.Security
{
    public static class CareerPointsSecurity
    {
        public static uint CalculateChecksum(long startTimestamp, int points, double distanceMeters)
        {
            var hashArg = startTimestamp / (points + distanceMeters + 1);
            var hash = (uint) (hashArg);
            hash = ~hash;

            // Example: 0x12345678 inverts to 0xEDCBA987, and swapping the halves gives 0xA987EDCB.
            var lowHalfMovedUp = (hash & 0x0000ffff) << 16;
            var highHalfMovedDown = (hash & 0xffff0000) >> 16;

            return lowHalfMovedUp | highHalfMovedDown;
        }
    }
}
