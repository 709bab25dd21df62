/*
 * Manages ghost riders for a route training, passing additions and removals to the RouteTraining
 * and taking the main rider from it. Besides the base class's riders, it can add three tutorial
 * riders once. They start just behind the main rider, ride slightly faster, and are kept in their
 * own list that is updated after the base update on each Update call.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.GhostRiders
{
    public class RouteGhostRidersController : BaseGhostRidersController
    {
        private readonly List<GhostRider> tutorialRiders = new List<GhostRider>();

        public RouteGhostRidersController(ITraining training, bool allowsGhostRiders) : base(training, allowsGhostRiders)
        {
        }

        /// <summary>
        /// The as cast yields null when the training isn't a RouteTraining, and the members below
        /// would then throw on use.
        /// </summary>
        private RouteTraining Training => training as RouteTraining;
        protected override BaseRouteRider MainRider => Training.MainRider;

        public override void Update()
        {
            base.Update();
            UpdateGhostRiders(tutorialRiders);
        }

        public void AddTutorialRiders()
        {
            // Repeated calls are ignored once tutorial riders exist.
            if (tutorialRiders.Count > 0)
            {
                return;
            }

            List<GhostRider> riders = GhostRidersFactory.CreateTutorialRiders(
                MainRider.Ftp,
                MainRider.Weight,
                MainRider.Route,
                assetInstanceManager
            );
            
            double mainRiderSpeed = MainRider.Speed;

            for (int i = 0; i < riders.Count; i++)
            {
                var rider = riders[i];
                AddGhostRider(rider);
                tutorialRiders.Add(rider);

                // Riders start 15 behind the main rider but never before the route start: at route
                // distance 100 they begin at 85, at 10 they begin at 0.
                rider.RouteDistance = Math.Max(MainRider.RouteDistance - 15, 0);

                // With the main rider at speed 8, the three get 9, 10 and 11, so they pull ahead;
                // a stopped main rider leaves them stopped.
                if (mainRiderSpeed > 0)
                {
                    rider.Speed = mainRiderSpeed + i + 1;
                }
                else
                {
                    rider.Speed = 0;
                }
            }
        }

        protected override void AddGhostRider(GhostRider rider)
        {
            Training.AddGhostRider(rider);
        }

        protected override void RemoveGhostRider(int riderId)
        {
            Training.RemoveGhostRider(riderId);
        }
    }
}
