/*
 * Flash message placement; Bottom is zero, the default value.
 */
using PeldaRia.UI.FlashMessage;

namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageLocation
    {
        Bottom,
        Top
    }
}
