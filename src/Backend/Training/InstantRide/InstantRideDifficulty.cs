/*
 * Instant ride difficulty levels, Unknown being the zero default.
 */
namespace Sydenor.Backend.Training.InstantRide
{
    public enum InstantRideDifficulty
    {
        Unknown, 
        Easy, 
        Medium, 
        Hard
    }
}
