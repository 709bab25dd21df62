/*
 * An info dialog variant whose title and description are both empty strings.
 */
namespace Sydenor.UI.Dialog
{
    public class EmptyInfoDialog : InfoDialog
    {
        protected override string GetTitleText()
        {
            return "";
        }

        protected override string GetDescriptionText()
        {
            return "";
        }
    }
}
