/*
 * Event data carrying one app state value, fixed at construction and read-only afterwards.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class AppStateEventArgs : EventArgs
    {
        public IAppState AppState { get; }

        public AppStateEventArgs(IAppState appState)
        {
            AppState = appState;
        }
    }
}
