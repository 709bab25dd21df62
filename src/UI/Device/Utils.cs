/*
 * Maps a device signal strength to one of five icon sprites. The static constructor loads the
 * sprites once from Resources, from the paths signal-0 to signal-4.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class Utils
    {
        private const string SignalStrengthIconPathFormat = "Images/Icons/signal-{0}";

        private static readonly Sprite[] SignalStrengthSprites;

        static Utils()
        {
            SignalStrengthSprites = new Sprite[5];
            for (int i = 0; i < 5; i++)
            {
                SignalStrengthSprites[i] = Resources.Load<Sprite>(string.Format(SignalStrengthIconPathFormat, i));
            }
        }

        public static Sprite GetSignalStrengthSprite(this Backend.Device.SignalStrength signalStrength)
        {
            var index = SignalStrength2SpriteIndex(signalStrength.Value);
            return SignalStrengthSprites[index];
        }

        private static int SignalStrength2SpriteIndex(int value)
        {
            // Divides into buckets of 25, rounding up, then clamps to the five sprites: 0 gives 0,
            // 1 to 25 give 1, 26 gives 50/25 = 2, and 76 or more gives 4. Negative values truncate
            // toward zero and clamp to 0.
            return VTMath.Clamp((value + 24) / 25, 0, 4);
        }
    }
}
