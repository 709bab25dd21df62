/*
 * Flash message severity, ordered Info, Warning, Error from zero.
 */
using PeldaRia.UI.FlashMessage;

namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageType
    {
        Info,
        Warning,
        Error
    }
}
