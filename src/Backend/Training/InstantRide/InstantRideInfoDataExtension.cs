/*
 * Maps a ride's difficulty string to the difficulty enum by an exact, case-sensitive match on
 * "easy", "medium" and "hard".
 */
namespace Sydenor.Backend.Training.InstantRide
{
    public static class InstantRideInfoDataExtension
    {
        public static InstantRideDifficulty GetDifficulty(this InstantRideInfoData thiz)
        {
            switch (thiz.DifficultyStringValue)
            {
                case "easy":
                {
                    return InstantRideDifficulty.Easy;
                }

                case "medium":
                {
                    return InstantRideDifficulty.Medium;
                }

                case "hard":
                {
                    return InstantRideDifficulty.Hard;
                }

                // A null string, another casing such as "Easy", or any other value ends here and
                // gives Unknown.
                default:
                {
                    return InstantRideDifficulty.Unknown;
                }
            }
        }
    }
}
