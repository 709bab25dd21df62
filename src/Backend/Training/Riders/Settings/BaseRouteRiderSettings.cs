/*
 * Real-rider settings plus a route trajectory and optional jersey and male or female preset
 * overrides, each nullable.
 */
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class BaseRouteRiderSettings : RealRiderSettings
    {
        public Trajectory Route { get; set; }
        
        public int? ForceJerseyId { get; set; }
        
        public int? ForceMalePresetId { set; get; }
        
        public int? ForceFemalePresetId { set; get; }
    }
}
