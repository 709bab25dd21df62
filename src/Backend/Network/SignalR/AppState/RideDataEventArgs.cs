/*
 * Event data holding one ride data snapshot, set once in the constructor and read-only afterwards.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class RideDataEventArgs : EventArgs
    {
        public AppTrainingData RideData { get; }

        public RideDataEventArgs(AppTrainingData rideData)
        {
            RideData = rideData;
        }
    }
}
