/*
 * Console message levels in alphabetical order; Debug is zero.
 */
namespace Vuplex.WebView
{
    public enum ConsoleMessageLevel
    {
        Debug,
        Error,
        Log,
        Warning
    }
}
