/*
 * Extends IRider with a route trajectory, distance along it, lap distance, jersey, finish state
 * and multi-lap setup; RouteFinishTime holds the invalid finish time.
 */
using System;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRouteRider : IRider
    {
        Trajectory Route { get; }
        double RouteDistance { get; set; }
        double LapDistance { get; }
        int JerseyId { get; }

        bool IsAtFinish { get; }
        double FinishTime { get; }

        void BackToStart();
        void SetMultiLap(int lapCount, double lapLength);
        
        bool HiddenInRiderListViews { get; set; }
        
        UserAvatarSetup AvatarSetup { get; }
    }

    public static class RouteFinishTime
    {
        /// <summary>
        /// Double.MaxValue, so any real finish time compares below it.
        /// </summary>
        public const double InvalidFinishTime = Double.MaxValue;
    }
}
