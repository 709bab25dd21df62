/*
 * The four states of a training, Prepared being the zero default.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Training
{
    public enum TrainingState
    {
        Prepared, 
        Running, 
        Paused, 
        Finished
    }
}
