/*
 * Message carrying an app state as a single read-only string.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppStateUpdateMessage
    {
        public string AppState { get; }

        public CompAppStateUpdateMessage(string appState)
        {
            AppState = appState;
        }
    }
}
