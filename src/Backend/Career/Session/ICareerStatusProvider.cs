/*
 * Reads career info, the current and next level, and the current main level, each with its index
 * returned through an out parameter. It also lists achievements, which can be filtered by an
 * optional predicate.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    public interface ICareerStatusProvider
    {
        CareerInfoData GetCareerInfo();

        CareerLevelData GetCurrentLevel(out int currentLevelIndex);
        CareerLevelData GetNextLevel(out int nextLevelIndex);

        /// <summary>
        /// When filter is left null, no predicate is passed.
        /// </summary>
        List<CareerAchievementData> GetCareerAchievements(
            Func<CareerAchievementData, bool> filter = null);

        CareerMainLevelData GetCurrentMainLevel(out int currentMainLevelIndex);
    }
}
