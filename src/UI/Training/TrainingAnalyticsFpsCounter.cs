/*
 * Builds a histogram of how many seconds the frame rate stayed at each whole FPS value from 0 to
 * MaxFps. Each frame it reads the shared FpsCounter, unless the counter is paused.
 */
using Sydenor.Utils;
using PeldaRia.Maths;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class TrainingAnalyticsFpsCounter : MonoBehaviour
    {
        public bool IsPaused { get; set; }

        /// <summary>
        /// The index is the rounded FPS, and the value is the seconds accumulated at that rate.
        /// </summary>
        private double[] times = new double[MaxFps + 1];
        private FpsCounter counter;
        public const int MaxFps = 60;

        private void Start()
        {
            counter = FpsCounter.SharedInstance;
        }

        /// <summary>
        /// Sums the buckets from from through to inclusive, with to capped at MaxFps. For example,
        /// GetTime(0, 29) gives the time spent under 30 FPS.
        /// </summary>
        public double GetTime(int from, int to)
        {
            double result = 0;
            to = System.Math.Min(to, MaxFps);
            for (int i = from; i <= to; i++)
            {
                result += times[i];
            }

            return result;
        }
        
        private void Update()
        {
            if (IsPaused || counter == null)
            {
                return;
            }

            double currentFps = counter.Fps;
            if (double.IsNaN(currentFps) || double.IsInfinity(currentFps))
            {
                return;
            }
            int currentFpsInt = VTMath.RountToInt(currentFps);
            // Rates above 60, such as 75, are counted in the top bucket.
            currentFpsInt = VTMath.Clamp(currentFpsInt, 0, MaxFps);
            times[currentFpsInt] += Time.deltaTime;
        }
    }
}
