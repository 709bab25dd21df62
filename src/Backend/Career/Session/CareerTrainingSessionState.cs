/*
 * The three states a training session moves through.
 */
namespace Sydenor.Backend.Career.Session
{
    public enum CareerTrainingSessionState
    {
        Initialized = 0,
        Running,
        Terminated
    }
}
