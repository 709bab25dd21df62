/*
 * Desktop sizes for the requirement card: 80 pixels high, a 40-pixel left circle, a 32-pixel right
 * icon and font size 25. The Vector2 overrides make both icons square.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardDesktop : AutoscanCheckCardBase
    {
        private const int ViewHeight = 80;
        private const int LeftIconSize = 40;
        private const int RightIconSize = 32;
        
        protected override int GetFontSize() => 25;
        protected override int GetViewHeight() => ViewHeight;
        protected override Vector2 GetLeftIconSize() => new Vector2(LeftIconSize, LeftIconSize);
        protected override Vector2 GetRightIconSize() => new Vector2(RightIconSize, RightIconSize);
    }
}
