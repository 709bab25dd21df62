/*
 * String keys for user metadata: heart rate, cycling cadence, cycling power and cycling trainer.
 */
namespace Sydenor.Utils
{
    public static class UserMetadata
    {
        public const string HeartRateKey = "heart";
        public const string CyclingCadenceKey = "cycling-cadence";
        public const string CyclingPowerKey = "cycling-power";
        public const string CyclingTrainerKey = "cycling-trainer";
    }
}
