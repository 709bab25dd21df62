/*
 * Lifecycle of one training: its state moves among Prepared, Running, Paused and Finished through
 * Start, Pause, Resume and Finish, each returning a bool, and StateChanged passes along the
 * training that changed. It also exposes start time, timer, elapsed time and the activity built
 * from the session.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Timer;

namespace Sydenor.Backend.Training
{
    public interface ITraining 
    {
        TrainingState State { get; }

        DateTime StartTimeUtc { get; }

        TrainingTimer Timer { get; }
        
        ActivityUploadState ActivityUpload { get; }

        double Time { get; }
        
        bool IsPrepared { get; } 

        bool IsRunning { get; }

        bool IsPaused { get; }

        bool IsFinished { get; }

        bool InProgress { get; }
        
        int MinActivityDuration { get; }

        CareerTrainingSession CareerSession { get; }

        bool AllowActivityImport { get; }

        event Action<ITraining> StateChanged;
        
        bool Start();
        bool Pause();
        bool Resume();
        bool Finish();
        
        ActivityData CreateActivity();
        Task<ActivityData> GetSavedActivity();

        Guid ActivityLocalId { get; }
    }
}
