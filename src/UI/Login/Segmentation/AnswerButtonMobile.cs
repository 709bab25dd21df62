/*
 * Mobile sizes for the answer row: 60 pixels high, a 30-pixel square icon and font size 19, all
 * read during the base Initialize.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonMobile : AnswerButtonBase
    {
        private const int ViewHeight = 60;
        private const int IconSize = 30;
        protected override int GetFontSize() => 19;
        protected override int GetIconSize() => IconSize;
        protected override int GetViewHeight() => ViewHeight;
    }
}
