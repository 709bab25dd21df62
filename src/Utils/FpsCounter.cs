/*
 * Unity component that counts frames and measures frame rate as the inverse of the average frame
 * time over the last 60 Update calls. The first instance to wake becomes SharedInstance.
 */
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Utils
{
    public class FpsCounter : MonoBehaviour
    {
        private const int FrameCount = 60;

        private static FpsCounter instance;
        private long frameIndex;
        private RollingMovingAverage movingAverage;
        private double lastTimeSec = 0;

        private double Now => Clock.Now.TotalSeconds;
        
        public static FpsCounter SharedInstance => instance;
        public double Fps
        {
            get
            {
                var avgTimePerFrame = movingAverage.Value;
                // An average frame time of 0.02 s gives 50 fps; a zero average returns 0 instead
                // of dividing.
                return avgTimePerFrame == 0 ? 0 : 1 / avgTimePerFrame;
            }
        }

        public long FrameIndex => frameIndex;

        private void Awake()
        {
            movingAverage = new RollingMovingAverage(FrameCount);
            if (instance == null)
            {
                instance = this;
            }
        }
        
        private void Update()
        {
            frameIndex++;

            var timeSec = Now;
            // lastTimeSec starts at 0, so the first sample is the whole clock time up to the first
            // Update.
            var dt = timeSec - lastTimeSec;
            lastTimeSec = timeSec;
            movingAverage.Push(dt);
        }
    }
}
