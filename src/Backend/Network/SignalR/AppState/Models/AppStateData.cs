/*
 * Base app state reported over SignalR: the state kind, NoRide by default, and data about the last
 * finished training, serialized as "state" and "lastTrainingData". Value equality over both fields
 * lets the provider skip sending a state that matches the one it already holds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppStateData : IAppState
    {
        [JsonProperty("state")]
        public AppStateType State { get; set; } = AppStateType.NoRide;
        
        [JsonProperty("lastTrainingData")]
        public LastTrainingData LastTrainingData { get; set; }

        public override bool Equals(object obj)
        {
            return obj is AppStateData data &&
                   State == data.State &&
                   EqualityComparer<LastTrainingData>.Default.Equals(LastTrainingData, data.LastTrainingData);
        }

        public override int GetHashCode()
        {
            int hashCode = -1745100343;
            hashCode = hashCode * -1521134295 + State.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<LastTrainingData>.Default.GetHashCode(LastTrainingData);
            return hashCode;
        }
    }
}
