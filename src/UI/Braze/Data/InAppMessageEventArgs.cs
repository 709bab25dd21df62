/*
 * Event argument that carries one received in-app message; the controller rejects a null Message.
 */
using System;

namespace Sydenor.UI.Braze.Data
{
    public class InAppMessageEventArgs : EventArgs
    {
        public InAppMessageData Message { get; }

        public InAppMessageEventArgs(InAppMessageData data)
        {
            Message = data;
        }
    }
}
