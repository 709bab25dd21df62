/*
 * Free-ride training pinned to the warmup activity phase. The rider, session id and name go
 * unchanged to the free-ride base.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Route
{
    public class WarmupTraining : FreeRideTraining
    {
        public WarmupTraining(FreeRideRider rider, Guid trainingSessionId, string name)
            : base(rider, trainingSessionId, ActivityPhase.Warmup, name)
        {
        }
    }
}
