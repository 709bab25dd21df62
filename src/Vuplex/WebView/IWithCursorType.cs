/*
 * Raises CursorTypeChanged carrying the cursor type as a string.
 */
using System;

namespace Vuplex.WebView
{
    public interface IWithCursorType
    {
        event EventHandler<EventArgs<string>> CursorTypeChanged;
    }
}
