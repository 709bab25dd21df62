/*
 * Screen base whose background is a single dark-blue image, created in place of the base
 * background and stretched to the screen's size on every layout pass.
 */
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Update.New.Temp
{
    public class TempBaseScreen : BaseScreen
    {
        private UIImage background;

        protected override void CreateBackgroundImage()
        {
            background = Create<UIImage>(transform);
            background.name = "background";
            background.Color = Colors.Temp.DarkInkBlue96;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            background.Size = Size;
        }
    }
}
