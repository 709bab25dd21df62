/*
 * Screen drawn in overlay style, with a Black90 Image component added as its backdrop.
 */
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens
{
    public class OverlayScreen : BaseScreen
    {
        protected override void Initialize()
        {
            base.Initialize();
            Style = ScreenStyle.Overlay;
            AddComponent<Image>().color = Colors.Black90;
        }
    }
}
