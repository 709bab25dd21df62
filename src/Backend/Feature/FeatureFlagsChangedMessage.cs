/*
 * Carries the feature-flag set before and after a change; FeatureManager publishes it with copies
 * of both sets.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Feature
{
    public class FeatureFlagsChangedMessage
    {
        public FeatureFlagsChangedMessage(SortedSet<FeatureFlag> oldSet, SortedSet<FeatureFlag> newSet)
        {
            OldSet = oldSet;
            NewSet = newSet;
        }

        public SortedSet<FeatureFlag> OldSet { get; }

        public SortedSet<FeatureFlag> NewSet { get; }
    }
}
