/*
 * Holds a hub connection state and optional text. The hub publishes it on every hub state change
 * and, with the exception message, on a failed connect; Message stays empty with the one-argument
 * constructor.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public class CompAppHubConnectionChangeStateMessage
    {
        public SignalRStateType SignalRState { get; }
        
        public string Message { get; } = string.Empty;
        
        public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState)
        {
            SignalRState = signalRState;
        }

        public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState, string message)
        {
            SignalRState = signalRState;
            Message = message;
        }
    }
}
