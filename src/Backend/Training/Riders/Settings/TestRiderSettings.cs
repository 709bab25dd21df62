/*
 * Route-following settings that carry the test rider's data.
 */
using Sydenor.Backend.Route.TestRider;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class TestRiderSettings : ArtificialRiderSettings
    {
        public TestRiderData TestRiderData;
    }
}
