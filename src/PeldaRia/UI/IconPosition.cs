/*
 * Icon side, Left or Right; Left is the zero default.
 */
namespace PeldaRia.UI
{
    public enum IconPosition
    {
        Left,
        Right
    }
}
