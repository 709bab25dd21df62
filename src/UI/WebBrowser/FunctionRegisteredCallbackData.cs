/*
 * A settable pair of a callback id and the parameters it was called with.
 */
namespace Sydenor.UI.WebBrowser
{
    public class FunctionRegisteredCallbackData
    {
        public string CallbackId { get; set; }
        public string[] CalledParams { get; set; }
    }
}
