/*
 * Holds one rider's display values for the riders list, taken from an IRouteRider; RidersViewBase
 * filters these by Gender.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderWrapper {
        public IRouteRider Rider { get; set; }
        public string AvatarUrl { get; set; }
        public Color UserColor { get; set; }
        public string CountryCode { get; set; }
        public string TeamName { get; set; }
        public string NameShort { get; set; }
        public string NameLong { get; set; }
        public double Power { get; set; }
        public double Speed { get; set; }
        public double FTP { get; set; }
        public double Weight { get; set; }
        public double RouteDistance { get; set; }
        public bool IsLeader { get; set; }
        /// <summary>
        /// Both ids start at -1 until assigned.
        /// </summary>
        public int RiderId { get; set; } = -1;
        public int UserId { get; set; } = -1;
        /// <summary>
        /// Starts at double.MinValue until assigned.
        /// </summary>
        public double FinishTime { get; set; } = double.MinValue;
        public UserGender Gender { get; set; }
    }
}
