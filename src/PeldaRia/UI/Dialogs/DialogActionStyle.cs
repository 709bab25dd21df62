/*
 * Styles for dialog actions; Default is the zero value.
 */
namespace PeldaRia.UI.Dialogs
{
    public enum DialogActionStyle
    {
        Default,
        Cancel,
        Destructive
    }
}
