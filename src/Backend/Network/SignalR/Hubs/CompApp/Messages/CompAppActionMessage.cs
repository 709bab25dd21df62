/*
 * Messages for actions arriving from the app: a bare action type, or one with a typed payload. The
 * string constructor parses JSON text into T through SignalRJson, then chains to the typed
 * constructor.
 */
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppActionMessage
    {
        public CompAppIncomingActionType Action { get; }

        public CompAppActionMessage(CompAppIncomingActionType action)
        {
            Action = action;
        }
    }
    
    public class CompAppActionMessage<T> : CompAppActionMessage
    {
        public T Data { get; }

        public CompAppActionMessage(CompAppIncomingActionType action, T data) : base(action)
        {
            Data = data;
        }
        
        public CompAppActionMessage(CompAppIncomingActionType action, string data) : this(action, SignalRJson.FromString<T>(data)) { }
    }
}
