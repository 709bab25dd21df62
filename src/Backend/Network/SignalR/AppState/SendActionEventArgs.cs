/*
 * Event data pairing an outgoing action type with its payload; both are set once and read-only.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class SendActionEventArgs : EventArgs
    {
        public SendActionType Type { get; }
        
        public ISendActionData Data { get; }

        public SendActionEventArgs(SendActionType type, ISendActionData data)
        {
            Type = type;
            Data = data;
        }
    }
}
