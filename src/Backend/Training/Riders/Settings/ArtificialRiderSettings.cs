/*
 * Extends the shared rider settings with the trajectory the rider follows.
 */
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class ArtificialRiderSettings : RiderSettings
    {
        public Trajectory Route;
    }
}
