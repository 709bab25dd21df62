/*
 * Fixed 190x112 tile with a White8 background and an 8-pixel corner radius; CardBig reads
 * ViewHeight to place its description above a row of these.
 */
using PeldaRia.UI;
using PeldaRia.Maths;
using UnityEngine;
using TMPro;
using Sydenor.UI.Factories;


namespace Sydenor.UI.Workout.Common.Cards
{
    public class DetailInfoView : UIView
    {
        public const float ViewHeight = 112;
        private const float ViewWidth = 190;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Workouts.White8;
            SetCornerRadius(8);
        }
    }
}
