/*
 * Image view that, on initialization, loads a pin sprite from Resources, tints it black and fixes
 * its size at 7.68 by 9.39.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class AltitudeChartSplitMarker : UIImageView
    {
        private const string IconPath = "Images/AltitudeChart/pin-rider";

        protected override void Initialize()
        {
            base.Initialize();
            Sprite = Resources.Load<Sprite>(IconPath);
            Color = Colors.Black;

            Size = new Vector2(7.68f, 9.39f);
        }
    }
}
