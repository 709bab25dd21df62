/*
 * Fetches the achievements screen's data from the challenge and career managers on Start. It
 * fetches again whenever a career-achievements or challenges refresh message is handled, each time
 * replacing all three lists through screen.SetData. It expects to sit on the same object as an
 * AchievementsScreenBase, which adds it in Awake.
 */
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using PeldaRia.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsScreenController : BaseViewController,
        IHandle<CareerAchievementsRefreshedMessage>, IHandle<ChallengesRefreshedMessage>
    {
        private AchievementsScreenBase screen;

        private IChallengeManager challengeManager;
        private CareerManager careerManager;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<AchievementsScreenBase>();

            challengeManager = IoC.Get<IChallengeManager>();
            careerManager = IoC.Get<CareerManager>();
        }

        protected override void Start()
        {
            base.Start();
            LoadData();
        }

        private void LoadData()
        {
            // Only completed challenges are kept. The query is lazy and is enumerated when the
            // list view copies it with ToList.
            var completedChallenges = challengeManager.GetChallenges().Where(c => c.IsCompleted);
            var lifetimeAchievements = GetLifetimeAchievementsToDisplay();
            var outdoorAchievements = GetOutdoorAchievementsToDisplay();

            screen.SetData(completedChallenges, lifetimeAchievements, outdoorAchievements);
        }

        private IEnumerable<CareerAchievementData> GetLifetimeAchievementsToDisplay()
        {
            // Lifetime achievements must be completed and must be neither notification-only nor
            // outdoor.
            return careerManager.GetCareerAchievements(c =>
                !c.NotificationOnly && c.IsCompleted() && !c.IsOutdoor);
        }
        
        private IEnumerable<CareerAchievementData> GetOutdoorAchievementsToDisplay()
        {
            // Completed outdoor achievements are sorted newest unlock first. If the manager
            // returns null, the section shows its placeholder and the in-progress lookup is
            // skipped.
            var outdoorAchievements = careerManager.GetCareerAchievements(a => a.IsOutdoor && a.IsCompleted())?.OrderByDescending(a => a.UnlockedAt).ToList();

            if (outdoorAchievements == null)
                return null;
            
            // Picks at most one in-progress outdoor achievement, the one with the highest
            // GetProgress.
            var inProgressOutdoorAchievements = careerManager.GetCareerAchievements(a => a.IsOutdoor && a.IsInProgress())?.MaxBy(a => a.GetProgress());

            if (inProgressOutdoorAchievements != null)
            {
                // At index 0 it fills the first outdoor card, which the list view leaves without a
                // detail click handler.
                outdoorAchievements.Insert(0, inProgressOutdoorAchievements);
            }
            
            return outdoorAchievements;
        }

        public void RedirectToSupport()
        {
            // Called from the help button on the outdoor section header.
            UIUtils.OpenUrl("https://support.example/knowledge-base");
        }

        public void Handle(CareerAchievementsRefreshedMessage message)
        {
            LoadData();
        }

        public void Handle(ChallengesRefreshedMessage message)
        {
            LoadData();
        }
    }
}
