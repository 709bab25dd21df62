/*
 * Pauses or resumes the AR controller and the route video together, in the same order each time.
 * Either one may be null, and then only the other is driven.
 */
using Sydenor.UI.AR;
using Sydenor.UI.Video;

namespace Sydenor.UI.Training
{
    public class TrainingPlaybackHelper
    {
        private readonly RouteVideo video;
        private readonly TrainingARController arController;

        public TrainingPlaybackHelper(RouteVideo video, TrainingARController arController)
        {
            this.video = video;
            this.arController = arController;
        }

        public void Resume()
        {
            if (arController != null)
            {
                arController.Resume();
            }
            if (video != null)
            {
                video.VideoPlayer.Resume();
            }
        }

        public void Pause()
        {
            if (arController != null)
            {
                arController.Pause();
            }
            if (video != null)
            {
                video.VideoPlayer.Pause();
            }
        }
    }
}
