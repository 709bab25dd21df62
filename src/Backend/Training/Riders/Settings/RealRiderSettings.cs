/*
 * Settings for the real rider. They add the user profile, device set manager, FTP estimator and
 * career session to the shared settings.
 */
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class RealRiderSettings : RiderSettings
    {
        private const int DefaultRealRiderId = 1;

        /// <summary>
        /// Defaults to 1 unless the caller sets another id.
        /// </summary>
        public int RiderId = DefaultRealRiderId;
        public UserData UserData; 
        public DeviceSetManager DeviceSetManager; 
        public FtpEstimator FtpEstimator; 
        public CareerTrainingSession CareerTrainingSession; 
    }
}
