/*
 * Groups riders along a route into clusters by recursively splitting the rider list at its largest
 * distance gap. A split happens whenever that gap exceeds maxRidersGap or the span exceeds
 * maxClusterSize. Cluster copies the riders whose ids are not excluded into a reused list and
 * hands it to ClusterRecursive, which expects riders ordered from furthest to nearest
 * RouteDistance. After a split, the two clusters that meet at the split point are merged again
 * when their centers are closer than maxRidersGap.
 */
using Sydenor.Backend.Training.Riders;
using System.Collections.Generic;
using System;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Training
{
	public class RidersCluster
	{
		public int RidersCount { get; }
		public double ClusterSize { get; }
		public double MinDistance { get; }
		public double MaxDistance { get; }
		public double CenterDistance { get; }
		public IRouteRider FirstRider { get; }

		public RidersCluster(int count, double minDistance, double maxDistance, IRouteRider firstRider)
		{
			this.RidersCount = count;
			this.MinDistance = minDistance;
			this.MaxDistance = maxDistance;
			// MaxDistance is the furthest rider, so ClusterSize is the span and CenterDistance is
			// its midpoint.
			this.ClusterSize = MaxDistance - MinDistance;
			this.CenterDistance = MinDistance + ClusterSize / 2;
			this.FirstRider = firstRider;
		}
	}

	public class RidersClustering
	{
		private readonly double maxRidersGap;
		private readonly double maxClusterSize;

		private readonly List<IRouteRider> localRiders = new List<IRouteRider>();
		private static List<RidersCluster> EmptyList { get; } = new List<RidersCluster>();

		public RidersClustering(double maxRidersGap, double maxClusterSize)
		{
			this.maxRidersGap = maxRidersGap;
			this.maxClusterSize = maxClusterSize;
		}

		public IReadOnlyList<RidersCluster> Cluster(
			List<IRouteRider> riders,
			HashSet<int> excludedRiders)
		{
			localRiders.Clear();

			foreach (var rider in riders) {
				if (!excludedRiders.Contains(rider.Id)) {
					localRiders.Add(rider);
				}
			}

			return ClusterRecursive(localRiders, 0, localRiders.Count);
		}

		private List<RidersCluster> ClusterRecursive(IReadOnlyList<IRouteRider> riders, int start, int length)
		{
			if (length <= 0)
			{
				return EmptyList;
			}
			else if (length == 1)
			{
				return new List<RidersCluster>()
				{
					new RidersCluster(length, riders[start].RouteDistance, riders[start].RouteDistance, riders[start])
				};
			}
			else
			{
				var last = start + length - 1;
				// With riders ordered by descending RouteDistance, first minus last is the span of
				// this range.
				var clusterSize = riders[start].RouteDistance - riders[last].RouteDistance;
				// gapStart falls in start+1 to last, so both halves below hold at least one rider
				// and Last/First never see an empty list.
				var (biggestGap, gapStart) = FindMaxGap(riders, start, length);

				// Example with maxRidersGap 10, maxClusterSize 50 and distances 100, 95, 70, 68:
				// the span is 32 and the largest gap is 25 before 70. The range splits into 100–95
				// (center 97.5) and 70–68 (center 69), whose centers differ by 28.5, so they stay
				// apart.
				if (ShouldSplit(biggestGap, clusterSize))
				{
					var first = ClusterRecursive(riders, start, gapStart - start);
					var second = ClusterRecursive(riders, gapStart, last - gapStart + 1);

					var firstCluster = first.Last();
					var secondCluster = second.First();

					if ((firstCluster.CenterDistance - secondCluster.CenterDistance) < maxRidersGap)
					{
						first.Remove(firstCluster);
						second.Remove(secondCluster);

						// The merged cluster spans from the nearer cluster's minimum to the
						// further cluster's maximum and keeps the further cluster's first rider.
						var newCluster = new RidersCluster(firstCluster.RidersCount + secondCluster.RidersCount, secondCluster.MinDistance, firstCluster.MaxDistance, firstCluster.FirstRider);
						first.Add(newCluster);
						first.AddRange(second);
					}
					else
					{
						first.AddRange(second);
					}

					return first;
				}
				else
				{
					return new List<RidersCluster>()
					{
						new RidersCluster(length, riders[last].RouteDistance, riders[start].RouteDistance, riders[start])
					};
				}
			}
		}

		private bool ShouldSplit(double gap, double size)
		{
			if (gap > maxRidersGap) return true;
			if (size > maxClusterSize) return true;

			return false;
		}

		private static (double gap, int position) FindMaxGap(IReadOnlyList<IRouteRider> riders, int start, int length)
		{
			double gap = double.MinValue;
			int position = -1;

			// Each gap is the earlier rider's distance minus the next rider's; position is the
			// index of the rider after the gap.
			for (int i = start + 1; i < start + length; ++i)
			{
				double currentGap = riders[i - 1].RouteDistance - riders[i].RouteDistance;
				if (currentGap > gap)
				{
					gap = currentGap;
					position = i;
				}
			}

			return (gap, position);
		}
	}
}
