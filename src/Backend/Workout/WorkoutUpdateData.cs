/*
 * Carries the new name and description that WorkoutManager.UpdateWorkout sends; the DataMember
 * attributes give their serialized names.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Storage;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    public class WorkoutUpdateData
    {
        [DataMember(Name = "name")]
        public string Name;
        
        [DataMember(Name = "description")]
        public string Description;
    }
}
