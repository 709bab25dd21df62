/*
 * Small card that only fixes its size to 364x176 when initialized.
 */
using PeldaRia.UI;


namespace Sydenor.UI.Workout.Common.Cards
{
    public class CardSmall : CardBase
    {
        public const float DefaultCardWidth = 364;
        public const float DefaultCardHeight = 176;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new UnityEngine.Vector2(DefaultCardWidth, DefaultCardHeight);
        }
    }
}
