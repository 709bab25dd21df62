/*
 * Carries the configuration that a network controller reads once in its constructor: trajectory,
 * route id, server endpoint, app id, initial connection limitation and forced avatar preset ids.
 */
using MPCommon.Messages;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerSetting
    {
        public Trajectory Trajectory { get; set; }

        public int RouteId { get; set; }
        public string MpEndPointUrl { get; set; }
        public string MpClientAppId { get; set; }
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }
        public int? ForceMalePresetId { get;set; }
        public int? ForceFemalePresetId { get; set; }
    }
}
