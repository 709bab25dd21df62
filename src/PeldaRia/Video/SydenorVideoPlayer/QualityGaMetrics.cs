using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Accumulates playback time at each video height and the number of switches to each height.
    /// Heights without their own counter go into the Other fields.
    /// </summary>
    public class QualityGaMetrics
    {
        // Public properties to track the time for each height range
        public float TimeFor1440 { get; private set; }
        public float TimeFor1080 { get; private set; }
        public float TimeFor720 { get; private set; }
        public float TimeFor540 { get; private set; }
        public float TimeFor360 { get; private set; }
        public float TimeForOther { get; private set; }

        // Public properties to track switches to each quality level
        public int SwitchTo1440 { get; private set; }
        public int SwitchTo1080 { get; private set; }
        public int SwitchTo720 { get; private set; }
        public int SwitchTo540 { get; private set; }
        public int SwitchTo360 { get; private set; }
        public int SwitchToOther { get; private set; }

        // Internal tracking variables
        private int previousHeight;
        private float lastUpdateTime;

        private bool first = true;

        public QualityGaMetrics()
        {
        }

        /// <summary>
        /// Updates the actual quality and switching counts based on the latest height.
        /// </summary>
        /// <param name="height">The actual height of the video being played.</param>
        public void UpdateActualQuality(int height)
        {
            // Tracking starts with the first positive height, so zeros reported before playback
            // are ignored. previousHeight of -1 marks that no interval has been timed yet.
            if (first)
            {
                if (height <= 0)
                    return;
                first = false;
                previousHeight = -1;
                lastUpdateTime = Time.time;
            }
            float currentTime = Time.time;
            // Elapsed time is charged to the height that was active before this call, not to the
            // new one.
            float deltaTime = currentTime - lastUpdateTime;
            lastUpdateTime = currentTime;

            // Update the time spent in the previous quality level
            if (previousHeight != -1) 
            {
                UpdateTimeForHeight(previousHeight, deltaTime);
            }

            // Detect a quality switch
            if (height != previousHeight)
            {
                UpdateSwitchToHeight(height);
                previousHeight = height;
            }
        }

        /// <summary>
        /// Updates the appropriate time accumulator for the given height.
        /// </summary>
        private void UpdateTimeForHeight(int height, float deltaTime)
        {
            switch (height)
            {
                // -1 means not started and 0 means no frame, so neither adds time.
                case -1:
                case 0:
                    break;
                case 1440:
                    TimeFor1440 += deltaTime;
                    break;
                case 1080:
                    TimeFor1080 += deltaTime;
                    break;
                case 720:
                    TimeFor720 += deltaTime;
                    break;
                case 540:
                    TimeFor540 += deltaTime;
                    break;
                case 360:
                    TimeFor360 += deltaTime;
                    break;
                default:
                    TimeForOther += deltaTime;
                    break;
            }
        }

        /// <summary>
        /// Increments the switch counter for the given height.
        /// </summary>
        private void UpdateSwitchToHeight(int height)
        {
            switch (height)
            {
                case -1:
                case 0:
                    break;
                case 1440:
                    SwitchTo1440++;
                    break;
                case 1080:
                    SwitchTo1080++;
                    break;
                case 720:
                    SwitchTo720++;
                    break;
                case 540:
                    SwitchTo540++;
                    break;
                case 360:
                    SwitchTo360++;
                    break;
                default:
                    SwitchToOther++;
                    break;
            }
        }
    }
}
