/*
 * Builds the RiderWrapper rows that the riders list shows, either from a live route rider or from
 * a stored split result that takes the route length as its distance.
 */
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.RidersList
{
    public static class RiderListExtensions
    {
        /// <summary>
        /// Live riders get their current power and speed from the rider's attributes. FinishTime is
        /// set to double.MinValue, the value the list reads as not finished.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this IRouteRider rider)
        {
            return new RiderWrapper
            {
                Rider = rider,
                RiderId = rider.Id,
                AvatarUrl = rider.AvatarUrl,
                UserColor = rider.UserColor,
                TeamName = rider.Team,
                CountryCode = rider.CountryCode,
                NameShort = rider.NameShort,
                NameLong = rider.NameLong,
                Power = rider.GetCurrentValue(SydenorAttribute.Power),
                Speed = rider.GetCurrentValue(SydenorAttribute.Speed),
                FTP = rider.Ftp,
                Weight = rider.Weight,
                RouteDistance = rider.RouteDistance,
                FinishTime = double.MinValue,
                Gender = rider.Gender
            };
        }

        /// <summary>
        /// Split results have a finish time but no live data, so Speed and Power are
        /// double.MinValue and show as a dash. The result at position 1 is flagged as leader.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this UserSplitResultData splitResultData, double routeLength)
        {
            return new RiderWrapper
            {
                UserId = splitResultData.UserId,
                AvatarUrl = splitResultData.UserAvatarUrl,
                TeamName = splitResultData.TeamName,
                CountryCode = splitResultData.CountryCode,
                NameShort = splitResultData.NameShort,
                NameLong = splitResultData.NameLong,
                FinishTime = splitResultData.Time.TotalSeconds,
                RouteDistance = routeLength,
                Speed = double.MinValue,
                Power = double.MinValue,
                IsLeader = splitResultData.Position == 1,
                Gender = splitResultData.Gender
            };
        }
    }
}
