/*
 * Feeds the career screen with data from CareerManager. On Start it pushes current level, level
 * distribution, lifetime points and timeline data into the screen on the same GameObject. A
 * CareerHistogramRefreshedMessage repeats only the level and distribution update. It also resolves
 * the career-info URL for the screen's more-info button.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenController : AppScreenController, IHandle<CareerHistogramRefreshedMessage>
    {
        private CareerDetailScreenBase screen;
        private CareerManager careerManager;
        private SydenorComUrlProvider urlProvider;

        protected override void Awake()
        {
            base.Awake();

            // The screen is found on the same object, since the base screen adds this component to
            // itself.
            screen = GetComponent<CareerDetailScreenBase>();
            careerManager = IoC.Get<CareerManager>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateCareerData();
            UpdateLifetimeCareerPoints();
            UpdateCareerTimeline();
        }

        public async Task RedirectToCareerInfo()
        {
            try
            {
                // Tries the authenticated career URL first; any exception falls back to the public
                // career URL. If this component is destroyed during the await, no URL is opened.
                var url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.Career);
                if (IsDestroyed)
                    return;
                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.Career));
            }
        }

        private void UpdateCareerData()
        {
            // With no current main level, or an unknown level (-1), nothing is pushed and the
            // views keep their earlier state.
            var currentMainLevel = careerManager.GetCurrentMainLevel();
            if (currentMainLevel == null)
                return;
            
            var levelNumber = GetCurrentCareerLevel();
            if (levelNumber == -1)
                return;
            
            var currentLevelHistory = careerManager.GetLevelHistory(currentMainLevel.Id);

            var levelPercentile = careerManager.GetCurrentLevelPercentile();
            
            var distribution = careerManager.GetCareerLevelsDistribution();
            // Caps the highlighted level to the number of bars: level 12 with 10 entries gives 10.
            // A null distribution gives -1, which makes the distribution view show its no-data
            // placeholder.
            var croppedLevelNum = Math.Min(levelNumber, distribution?.Length ?? -1);
            
            screen.SetCareerData(
                currentMainLevel, levelNumber, croppedLevelNum,
                currentLevelHistory?.ReachedAt,
                levelPercentile);

            UpdateLevelDistributionData(distribution);
        }

        private void UpdateLevelDistributionData(float[] distribution)
        {
            screen.SetDistributionGraphData(distribution);
        }

        private void UpdateLifetimeCareerPoints()
        {
            var careerInfo = careerManager.GetCareerInfo();
            if (careerInfo == null)
                return;

            screen.SetLifetimeCareerPoints(careerInfo.CareerPointsOverall);
        }

        private void UpdateCareerTimeline()
        {
            screen.SetCareerTimelineData(careerManager);
        }

        private int GetCurrentCareerLevel()
        {
            // GetCurrentLevel reports a zero-based index through the out value or -1; this turns
            // it one-based and keeps -1 as the unknown marker.
            careerManager.GetCurrentLevel(out var levelNumber);
            if (levelNumber != -1)
                levelNumber += 1;
            return levelNumber;
        }

        /// <summary>
        /// Runs the same three updates as Start on demand.
        /// </summary>
        public void UpdateCareerTest()
        {
            UpdateCareerData();
            UpdateLifetimeCareerPoints();
            UpdateCareerTimeline();
        }

        /// <summary>
        /// Ignores messages that arrive after destruction and null messages; lifetime points and
        /// timeline are not refreshed here.
        /// </summary>
        void IHandle<CareerHistogramRefreshedMessage>.Handle(CareerHistogramRefreshedMessage message)
        {
            if (IsDestroyed)
                return;

            if (message != null)
                UpdateCareerData();
        }
    }
}
