namespace Sydenor.Backend.Network.SignalR.AppState.Models.Action
{
    /// <summary>
    /// The payload of an action the app sends to the companion app, serialized as JSON.
    /// </summary>
    public interface ISendActionData
    {
    }
}
