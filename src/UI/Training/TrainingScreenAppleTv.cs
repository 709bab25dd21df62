/*
 * Reuses the desktop training screen, but creates a SimpleMagnetView under its own transform as
 * the magnet view.
 */
using Sydenor.UI.Training.Magnet;
using PeldaRia.UI;

namespace Sydenor.UI.Training
{
    public class TrainingScreenAppleTv : TrainingScreenDesktop
    {
        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<SimpleMagnetView>(transform);
        }
    }
}
