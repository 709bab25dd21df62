/*
 * Preparation outcome Success, Cancel or Timeout; Success is zero.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingPreparedResult
    {
        Success,
        Cancel,
        Timeout
    }
}
