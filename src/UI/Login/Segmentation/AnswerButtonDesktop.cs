/*
 * Desktop sizes for the answer row: 80 pixels high, a 40-pixel square icon and font size 25, all
 * read during the base Initialize.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonDesktop : AnswerButtonBase
    {
        private const int ViewHeight = 80;
        private const int IconSize = 40;
        protected override int GetFontSize() => 25;
        protected override int GetIconSize() => IconSize;
        protected override int GetViewHeight() => ViewHeight;
    }
}
