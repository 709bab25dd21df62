/*
 * Screen presentation style, Plain by default or Overlay.
 */
namespace PeldaRia.UI
{
    public enum ScreenStyle
    {
        Plain,
        Overlay
    }
}
