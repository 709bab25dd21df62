/*
 * Lists the feature flags, tests a single flag, and accepts a user id.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Feature
{
    public interface IFeatureManager
    {
        IEnumerable<FeatureFlag> GetFlags();

        bool HasFlag(FeatureFlag flag);

        void SetUserId(int userId);
    }
}
