/*
 * Keeps riders in a list ordered by race position. On each Update it re-sorts the list, ranks net
 * and real riders in that order, and clusters riders for display. The main rider, the group leader
 * and, optionally, Strava riders are left out of clustering. Adding or removing a rider raises an
 * event, and a duplicate or unknown id is ignored silently. The clustering thresholds are derived
 * from the route length given at construction.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RidersUpdateResolver
    {
        public int MainRiderId { get; private set; }
        public int GroupRideLeaderId { get; private set; }

        private const double ScreenSize = 1024;
        private const double PinSize = 20;
        /// <summary>
        /// A pin takes 20/1024 of the screen width.
        /// </summary>
        private const double PinsScreenRatio = PinSize / ScreenSize;

        private readonly RidersClustering ridersClustering;
        private readonly List<IRouteRider> sortedRiders = new List<IRouteRider>();
        private readonly HashSet<int> clusteringExcludedId = new HashSet<int>();

        /// <summary>
        /// Empty default handlers let the events be raised without null checks.
        /// </summary>
        public event System.Action<IRider> RiderAdded = _ => { };
        public event System.Action<int> RiderRemoved = _ => { };

        public RidersUpdateResolver(double routeLength)
        {
            // The pin size is scaled to route length, e.g. a route of 10240 gives 200, so the
            // clustering thresholds are 100 and 300.
            var scaledInScreenPinSize = PinsScreenRatio * routeLength;
            ridersClustering = new RidersClustering(scaledInScreenPinSize * 0.5, scaledInScreenPinSize * 1.5);
        }

        public IReadOnlyList<IRouteRider> SortedRiders => sortedRiders;
        
        public IReadOnlyList<RidersCluster> SortedCluster { get; private set; }

        public void AddRider(IRouteRider rider)
        {
            // A duplicate id is ignored and raises no RiderAdded.
            if (ContainsRider(rider.Id))
            {
                return;
            }

            sortedRiders.Add(rider);
            RiderAdded(rider);
        }

        public void RemoveRider(int riderId)
        {
            // An unknown id is ignored and raises no RiderRemoved.
            var riderIndex = sortedRiders.FindIndex(r => r.Id == riderId);
            if (riderIndex == -1)
            {
                return;
            }

            sortedRiders.RemoveAt(riderIndex);
            RiderRemoved(riderId);
        }

        public IRouteRider GetRider(int riderId)
        {
            return sortedRiders.Find(r => r.Id == riderId);
        }
        
        public IRouteRider GetRiderWithUserId(int userId)
        {
            return sortedRiders.Find(r => r.UserId == userId);
        }

        public bool ContainsRider(int riderId)
        {
            return GetRider(riderId) != null;
        }

        public void Update(int mainRiderId, int groupRideLeaderId, bool excludeStravaRiders = false)
        {
            MainRiderId = mainRiderId;
            GroupRideLeaderId = groupRideLeaderId;

            // Sorting must come first because ranks follow list order.
            SortRiders();
            CalculateNetRank();

            // Cleared every update so exclusions from earlier calls, including Strava riders,
            // don't carry over.
            clusteringExcludedId.Clear();
            clusteringExcludedId.Add(mainRiderId);
            clusteringExcludedId.Add(groupRideLeaderId);

            if (excludeStravaRiders)
            {
                ExcludeStravaRiders(sortedRiders);
            }

            SortedCluster = ridersClustering.Cluster(sortedRiders, clusteringExcludedId);
        }

        private void ExcludeStravaRiders(List<IRouteRider> riders)
        {
            foreach (var rider in riders)
            {
                if (rider is StravaRider)
                {
                    clusteringExcludedId.Add(rider.Id);
                }
            }
        }

        private void SortRiders() // Insert sort
        {
            // Insertion sort is cheap when positions change little between updates, and the strict
            // comparison keeps equal riders in their existing order.
            for (var i = 1; i <= (sortedRiders.Count - 1); i++)
            {
                var value = sortedRiders[i];
                var j = i - 1;
                while (j >= 0)
                {
                    if (!ShouldSwapRiders(sortedRiders[j], value))
                    {
                        break;
                    }

                    sortedRiders[j + 1] = sortedRiders[j];
                    j -= 1;
                }

                sortedRiders[j + 1] = value;
            }
        }

        private void CalculateNetRank()
        {
            var rank = 0;
            foreach (var rider in sortedRiders)
            {
                // Ranks are 0-based and count only net and real riders; other riders keep whatever
                // NetRank they already had.
                if (rider is NetRider || rider is RealRider)
                {
                    rider.NetRank = rank;
                    ++rank;
                }
            }
        }

        private static bool ShouldSwapRiders(IRouteRider first, IRouteRider second)
        {
            // If either rider has finished, the earlier finish time comes first; otherwise the
            // greater route distance comes first, e.g. distances 500 then 800 are swapped so 800
            // leads.
            if (first.IsAtFinish || second.IsAtFinish)
            {
                return first.FinishTime > second.FinishTime;
            }

            return first.RouteDistance < second.RouteDistance;
        }
    }
}
