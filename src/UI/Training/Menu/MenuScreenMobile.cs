/*
 * Mobile variant of the ride menu that adds a lap button to the bottom row and renders at a fixed
 * screen scale of 1.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Device;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.I18n;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenMobile : MenuScreen
    {
        private const string iconLap = "menu-lap";
        
        public MenuButtonView LapButton { get; private set; }
        
        public override float ScreenScale => 1f;

        protected override void Initialize()
        {
            base.Initialize();
            LapButton = UIRect.Create<MenuButtonView>(bottomRow.transform);
            LapButton.SetButtonLabel(Other.Get("menuLap"));
            LapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLap)));
            LapButton.ButtonClickAction = () =>
            {
                Close();
                Controller.LapAction?.Invoke();
            };
            // Sibling index 0 puts the lap button first in the bottom row, ahead of the buttons
            // the base screen created.
            LapButton.transform.SetSiblingIndex(0);
        }

        public override void RemoveLapButton()
        {
            // Once destroyed, LapButton compares equal to null, which SetDisabledButtons checks
            // before using it.
            Destroy(LapButton.gameObject);
            base.RemoveLapButton();
        }
    }
}
