/*
 * Free-ride training pinned to the cooldown activity phase. The rider, session id and name go
 * unchanged to the free-ride base.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Route
{
    public class CooldownTraining : FreeRideTraining
    {
        public CooldownTraining(FreeRideRider rider, Guid trainingSessionId, string name)
            : base(rider, trainingSessionId, ActivityPhase.Cooldown, name)
        {
        }
    }
}
