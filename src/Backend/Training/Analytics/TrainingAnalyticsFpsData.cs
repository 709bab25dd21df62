/*
 * Collects how long a training spent in each frame-rate band, taken from a
 * TrainingAnalyticsFpsCounter. TrainingPerformanceAnalytics sends these durations.
 */
using System;
using Sydenor.UI.Training;
using UnityEngine;

namespace Sydenor.Backend.Training.Analytics
{
    public class TrainingAnalyticsFpsData
    {
        public double From0To10Duration;
        public double From10To20Duration;
        public double From20To25Duration;
        public double From25To30Duration;
        public double From30ToInfDuration;

        public static TrainingAnalyticsFpsData Create(TrainingAnalyticsFpsCounter counter)
        {
            // Without a counter, every band is 0.
            if (counter == null)
            {
                return new TrainingAnalyticsFpsData();
            }
            
            // Bands are passed as integer ranges 0–9, 10–19, 20–24, 25–29 and 30–Int32.MaxValue,
            // so the boundaries 10, 20, 25 and 30 open the next band.
            return new TrainingAnalyticsFpsData
            {
                From0To10Duration = counter.GetTime(0, 9), 
                From10To20Duration = counter.GetTime(10, 19), 
                From20To25Duration = counter.GetTime(20, 24),  
                From25To30Duration = counter.GetTime(25, 29),
                From30ToInfDuration = counter.GetTime(30, Int32.MaxValue)
            };
        }
    }
}
