/*
 * Carries the old distance, new distance and training time step of a detected route position jump.
 */
namespace Sydenor.Backend.Training.Riders
{
    public class RouteDistanceModifiedData
    {
        public double OldDistance { get; set; }
        public double NewDistance { get; set; }
        public double DeltaTime { get; set; }
    }
}
