/*
 * Returned by an import: the resulting workout plus the server's IsNew flag.
 */
namespace Sydenor.Backend.Workout
{
    public class WorkoutImportResultData
    {
        public WorkoutData Workout { get; set; }
        
        public bool IsNew  { get; set; }
    }
}
