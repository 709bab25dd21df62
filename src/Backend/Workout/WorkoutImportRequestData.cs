/*
 * Carries an imported workout file's name and text content into the import request.
 */
namespace Sydenor.Backend.Workout
{
    public class WorkoutImportRequestData
    {
        public string FileName;
        
        public string Content;
    }
}
