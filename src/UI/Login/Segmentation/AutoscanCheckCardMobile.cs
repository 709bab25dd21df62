/*
 * Mobile sizes for the requirement card: 60 pixels high, a 32-pixel left circle, a 24-pixel right
 * icon and font size 19. The Vector2 overrides make both icons square.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardMobile : AutoscanCheckCardBase
    {
        private const int ViewHeight = 60;
        private const int LeftIconSize = 32;
        private const int RightIconSize = 24;
        
        protected override int GetFontSize() => 19;
        protected override int GetViewHeight() => ViewHeight;
        protected override Vector2 GetLeftIconSize() => new Vector2(LeftIconSize, LeftIconSize);
        protected override Vector2 GetRightIconSize() => new Vector2(RightIconSize, RightIconSize);
    }
}
