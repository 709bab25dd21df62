/*
 * Mobile variant of the autoscan check screen: it supplies smaller header and subtitle sizes,
 * mobile check cards and tighter vertical spacing, and adds no focus navigation.
 */
using PeldaRia.UI;
using Sydenor.UI.Login.Segmentation;

namespace Sydenor.UI.Device
{
    public class AutoscanCheckScreenMobile : AutoscanCheckScreenBase
    {
        protected override int HeaderFontSize() => 32;

        protected override int SubtitleFontSize() => 24;

        protected override AutoscanCheckCardBase CreateCheckCard(string name) =>
            UIRect.Create<AutoscanCheckCardMobile>(transform, name);

        protected override int[] GetLayoutVerticalSpaces() => new int[] { 12, 16, 24 };
    }
}
