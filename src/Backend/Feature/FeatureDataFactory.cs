/*
 * Parses the feature-flag names from the API into a sorted set, mapping each name with
 * FeatureFlagExtension.ParseFlag.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Feature
{
    internal static class FeatureDataFactory
    {
        public static SortedSet<FeatureFlag> ParseFeatures(IEnumerable<string> jsonArray)
        {
            return JsonConvertor.ParseToSortedSet(jsonArray, FeatureFlagExtension.ParseFlag);
        }
    }
}
