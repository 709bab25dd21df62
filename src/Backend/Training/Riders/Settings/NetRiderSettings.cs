/*
 * Route-following settings for a rider identified by user id, with gender, optional preset
 * overrides and the period for its network runtime data updates.
 */
using Sydenor.Backend.Network;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class NetRiderSettings : ArtificialRiderSettings
    {
        public UserGender RiderGender { set; get; }
        
        public int UserId;
        public NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod;
        
        public int? ForceMalePresetId { set; get; }
        
        public int? ForceFemalePresetId { set; get; }
    }
}
