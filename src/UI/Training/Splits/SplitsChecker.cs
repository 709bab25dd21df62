/*
 * Follows the rider's distance along a route against its splits, which are given sorted. The
 * constructor pads the results list with one entry per split, so splits and results can be
 * addressed by the same index. Update is fed each new distance: it raises SplitPassed when a split
 * distance is crossed, and sets CurrentSplitIndex to the split the rider is approaching. The Get
 * and Set methods read or replace the stored user results per split index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Splits
{
    public class SplitsChecker
    {
        /// <summary>
        /// Distance before a split within which it counts as current. It uses the same units as the
        /// split distances.
        /// </summary>
        public const int CurrentSplitThreshold = 500;

        /// <summary>
        /// The last split is treated as the finish. This is -1 when there are no splits.
        /// </summary>
        public int FinishSplitIndex => splits.Count - 1;
        public int CurrentSplitIndex { get; private set; } = -1;

        List<RouteDetailSplitData> splits;
        List<RouteSplitResultData> splitResults;
        double distance;

        public Action<int> SplitPassed;

        public SplitsChecker (List<RouteDetailSplitData> sortedSplits, List<RouteSplitResultData> sortedSplitResults, double distance)
        {
            splits = sortedSplits.ToList();
            splitResults = new List<RouteSplitResultData>();
            if (sortedSplitResults != null)
            {
                splitResults.AddRange(sortedSplitResults);
            }
            // Padding entries carry only the split's distance and have no user results until
            // SetSplitResults is called.
            for (var i = splitResults.Count; i < sortedSplits.Count; i ++)
            {
                var splitResult = new RouteSplitResultData() { Distance = sortedSplits[i].Distance };
                splitResults.Add(splitResult);
            }
            this.distance = distance;
        }

        public Dictionary<RouteDetailSplitData, RouteSplitResultData> GetAllSplitsResults()
        {
            var allSplitsResults = new Dictionary<RouteDetailSplitData, RouteSplitResultData>();
            for (var i = 0; i < splits.Count; i ++)
            {
                // Dictionary.Add throws if two splits are equal as keys.
                allSplitsResults.Add(splits[i], splitResults[i]);
            }
            return allSplitsResults;
        }

        /// <summary>
        /// Returns the index just before the first split without user results. It is -1 when split
        /// 0 has none, and the last split index when every split has results.
        /// </summary>
        public int GetLastPassedSplitIndex ()
        {
            for (var i = 0; i < splits.Count; i ++)
            {
                // A split whose results are null or empty counts as not passed.
                if (splitResults == null || splitResults[i].UserResults == null || splitResults[i].UserResults.Count <= 0)
                {
                    return i - 1;
                }
            }
            return FinishSplitIndex;
        }

        public RouteDetailSplitData GetSplit (int index)
        {
            return splits[index];
        }

        public List<UserSplitResultData> GetSplitResults (int index)
        {
            return splitResults[index].UserResults;
        }

        public void SetSplitResults (int index, List<UserSplitResultData> splitResults)
        {
            this.splitResults[index].UserResults = splitResults;
        }

        /// <summary>
        /// Null when there are no result entries or the last one has no user results.
        /// </summary>
        public List<UserSplitResultData> FinishSplitResults => splitResults.LastOrDefault()?.UserResults;

        public void Update (double newDistance)
        {
            var oldDistance = distance;
            distance = newDistance;

            // Only the first split in list order crossed between the old and new distance is
            // reported. If one update jumps past two splits, only the lower one fires. Moving
            // backwards never fires.
            var passedSplit = splits.FindIndex(s => oldDistance < s.Distance && newDistance >= s.Distance);
            if (passedSplit != -1)
            {
                SplitPassed?.Invoke(passedSplit);
            }

            // A split at 2000 is current for distances above 1500 up to and including 2000.
            // Otherwise the value is -1.
            CurrentSplitIndex = splits.FindIndex(s => newDistance > s.Distance - CurrentSplitThreshold && newDistance <= s.Distance);
        }
    }
}
