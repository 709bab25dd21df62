/*
 * Data of a real rider during a training: identity, distance, power and career statistics, laps,
 * per-attribute sample buffers and a power buffer. Lap closes a lap from moving and total time,
 * Finish ends the ride at a training time, and ResetMovingAverageStats takes an integer filter.
 */
using System.Collections.Generic;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRealRider
    {
        bool UsedSimulators { get; }

        string Firstname { get; }
        string Lastname { get; }
        
        double Distance { get; }
        double ActivityDistance { get; }
        double PedallingPoints { get; }
        double NormalizedPower { get; }
        double TrainingStressScore { get; }
        double IntensityFactor { get; }
        double CareerIntensityFactor { get; }
        double Work { get; }
        double EstimatedFtp { get; }
        double CareerFtp { get; }
        
        List<Lap> Laps { get; }
        Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers { get; }
        ActivityPowerBuffer PowerBuffer { get; }
        double BurnedKCal { get; }
        double GetPeakPower(System.TimeSpan interval);
        ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute);

        CareerTrainingSession CareerSession { get; }
        Lap Lap(double movingTime, double totalTime);
        void Finish(double trainingTime);
        void ResetMovingAverageStats(System.Func<int, bool> filter);
        
        /// <summary>
        /// Adds a buffer for an attribute; GetSamplesBuffer and SamplesBuffers expose the buffers
        /// keyed by attribute.
        /// </summary>
        void AddAttributeBuffer(SydenorAttribute attribute);
    }
}
