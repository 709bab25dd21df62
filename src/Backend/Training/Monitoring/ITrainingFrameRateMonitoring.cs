/*
 * Checks training frame rate per app frame and sends results with activity, player and HLS
 * details.
 */
using System;
using Sydenor.UI.Video;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingFrameRateMonitoring
    {
        bool VideoIsDownloaded { get; set; }

        void Send(Guid activityId, string videoPlayerName, string frameProvider, bool usedHLS);

        void CheckFrameRate(long appFrame, RouteVideo video, bool guiAbove);
    }
}
