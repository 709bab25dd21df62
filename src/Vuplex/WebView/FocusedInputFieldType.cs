/*
 * Focused input kind: Text is zero and None is one.
 */
namespace Vuplex.WebView
{
    public enum FocusedInputFieldType
    {
        Text,
        None
    }
}
