/*
 * Chromium log levels from Verbose to Fatal, with Disabled last.
 */
namespace Vuplex.WebView
{
    public enum ChromiumLogLevel
    {
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disabled
    }
}
