/*
 * App state object whose State switches between Ride and NoRide.
 */
namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public interface IAppState
    {
        AppStateType State { get; set; }
    }
}
