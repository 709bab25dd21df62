using System.Threading.Tasks;
using Sydenor.Backend.Onboarding.Model;

namespace Sydenor.Backend.Onboarding
{
    /// <summary>
    /// Collects the onboarding segmentation answers.
    /// </summary>
    public interface IOnboardingManger
    {
        /// <summary>
        /// Builds an empty form for version 1.
        /// </summary>
        BasicSegmentationAnswersFormV1 CreateSegmentationFormV1();

        Task SendSegmentationAnswers(ISegmentationAnswersForm answeredForm);

        /// <summary>
        /// is created to make it similar with old realization, because there was a server request
        /// </summary>
        void SaveDashboardTutorialCompleted();
        
        /// <summary>
        /// is created to make it similar with old realization, because there was a server request
        /// </summary>
        void SaveRideTutorialCompleted();

        /// <summary>
        /// Records the page where the user skipped.
        /// </summary>
        Task SendSegmentationSkippedAsync(int pageNumber);
    }
}
