namespace Sydenor.Backend.Network.SignalR {
	/// <summary>
	/// Possible states of a HubConnection instance.Re-export of BestHTTP.SignalRCore.ConnectionStates
	/// </summary>
	public enum SignalRStateType {
		/// <summary>
		/// Listed in the same order as the states of the BestHTTP connection.
		/// </summary>
		Initial,
		Authenticating,
		Negotiating,
		Redirected,
		Reconnecting,
		Connected,
		CloseInitiated,
		Closed
	}
}
