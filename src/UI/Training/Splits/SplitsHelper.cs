/*
 * Keeps split results ordered by time and works out where a new time would rank among them.
 * InsertSplitResult inserts into a list already sorted by the time comparer. GetSplitRank walks
 * such a list and uses the stored positions; it returns a negative value when the positions around
 * the slot are not consecutive. Online races rank only by counting faster times.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Splits
{
    public static class SplitsHelper
    {
        /// <summary>
        /// Returns the index where the result was placed, or -1 for a null list. When no equal time
        /// exists, BinarySearch returns the bitwise complement of the insertion point, and ~index
        /// turns it back. An equal time is inserted at the matching entry's index, ahead of it.
        /// </summary>
        public static int InsertSplitResult(List<UserSplitResultData> sortedResults, UserSplitResultData result)
        {
            if (sortedResults == null) return -1;
            if (sortedResults.Count == 0)
            {
                sortedResults.Add(result);
                return 0;
            }

            var index = sortedResults.BinarySearch(result, new UserSplitResultDataTimeComparator());
            if (index < 0) index = ~index;
            sortedResults.Insert(index, result);

            return index;
        }

        /// <summary>
        /// If split result rank is negative, there can be several placed next to eachother, but not some random placed at the end of results.
        /// (if first results have rank 1, 2, 2, 3, rank 4 can't be at the end of results)
        /// </summary>
        public static int GetSplitRank(double time, List<UserSplitResultData> results, bool onlineRace = false)
        {
            // Outside races, results must be sorted fastest first, and the first slower result
            // fixes the slot. Example: with positions 1, 2, 5, a time that beats the third gives
            // -2, because 5 does not follow 2. A time that beats the second gives 2.
            if (onlineRace) return GetRaceRank(time, results);

            if (results == null) return 0;
            foreach (var result in results)
            {
                if (time < result.Time.TotalSeconds)
                {
                    if (CheckContinuousRank(result, results.ToArray()))
                    {
                        var rank = result.Position;
                        return rank > 0 ? rank : 1;
                    }
                    else
                    {
                        return -GetPreviousRank(result, results.ToArray());
                    }
                }
            }
            // The time is slower than every result. If the last position is under 100 and follows
            // its neighbour, the rank is count plus one; otherwise it is minus the last position.
            // An empty list ranks 1.
            if (results.Count() > 0)
            {
                var last = results.Last();
                if (last.Position < 100 && CheckContinuousRank(last, results.ToArray()))
                    return results.Count() + 1;
                return -results.Last().Position;
            }
            return 1;
        }

        private static int GetRaceRank(double time, IEnumerable<UserSplitResultData> results)
        {
            if (results == null) return 1;
            // Sorting the times makes the binary search valid, and an equal time returns that
            // time's index. Example: times 10, 20, 30 and a time of 25 give insertion point 2, so
            // rank 3.
            var values = results.OrderBy(r => r.Time.TotalSeconds).Select(x => x.Time.TotalSeconds).ToArray();

            var index = System.Array.BinarySearch(values, time);
            return (index >= 0 ? index : ~index) + 1;
        }

        /// <summary>
        /// A lone result counts as consecutive. Otherwise the previous result must hold rank - 1,
        /// or, for the first result, the next one must hold rank + 1.
        /// </summary>
        private static bool CheckContinuousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            if (results.Length == 1) return true;

            var index = System.Array.IndexOf(results, result);
            var rank = result.Position;
            if (index > 0)
            {
                return results[index - 1].Position == rank - 1;
            }
            else
            {
                return results.Length > 1 && results[index + 1].Position == rank + 1;
            }
        }

        private static int GetPreviousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            // The lookup uses IndexOf, so result must be an element of results. The first result
            // has no previous entry and gives 0.
            var index = System.Array.IndexOf(results, result);
            if (index > 0)
                return results[index - 1].Position;
            return 0;
        }

        public class UserSplitResultDataTimeComparator : IComparer<UserSplitResultData>
        {
            public int Compare(UserSplitResultData x, UserSplitResultData y)
            {
                // Orders by Time only, so equal times compare as equal.
                return x.Time.CompareTo(y.Time);
            }
        }
    }
}
