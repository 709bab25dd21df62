/*
 * Lists challenges, in full or by route or workout id, and registers a challenge by int id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge
{
    public interface IChallengeManager
    {
        IReadOnlyList<ChallengeItem> GetChallenges();
        Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync();
        IReadOnlyList<ChallengeItem> GetRouteChallenges(int routeId);
        IReadOnlyList<ChallengeItem> GetWorkoutChallenges(int workoutId);
        Task Register(int id);
        void ForceReload();
    }
}
