/*
 * Declares a challenge source with a synchronous list read and an async fresh read, plus separate
 * calls to clear cached data, force a reload and expire the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge
{
    public interface IChallengeDataProvider
    {
        void ClearCachedData();
        void ForceReload();
        IReadOnlyList<ChallengeItem> GetChallenges();
        Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync();
        void ExpireCache();
    }
}
