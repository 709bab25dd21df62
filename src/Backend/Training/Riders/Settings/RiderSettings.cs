/*
 * Base settings that every rider type shares: bike physical properties, body weight and avatar
 * setup.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Physics;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class RiderSettings
    {
        public BikePhysicalModelProperties BikePhysicalModelProperties;
        public double Weight;
        public UserAvatarSetup AvatarSetup;
    }
}
