/*
 * Drag behavior: scroll, drag within page or disabled; DragToScroll is zero.
 */
namespace Vuplex.WebView
{
    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }
}
