/*
 * An instruction tied to a route distance; without a duration it keeps the base class's 15 second
 * display time.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class DistanceInstruction : Instruction
    {
        /// <summary>
        /// DistanceChecker compares this with the main rider's RouteDistance.
        /// </summary>
        public double ShowAtRouteDistance { get; private set; }

        public DistanceInstruction(string text, double showAtRouteDistance) :
            base(text)
        {
            this.ShowAtRouteDistance = showAtRouteDistance;
        }

        public DistanceInstruction(string text, double showAtRouteDistance, TimeSpan duration) :
            base(text, duration)
        {
            this.ShowAtRouteDistance = showAtRouteDistance;
        }
    }
}
