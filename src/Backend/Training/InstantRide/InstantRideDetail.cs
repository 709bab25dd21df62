/*
 * Pairs the parsed instant ride info with its virtual leader's settings; the constructor rejects a
 * null for either, so both properties are non-null afterwards.
 */
namespace Sydenor.Backend.Training.InstantRide
{
    using System;

    using Sydenor.Backend.Training.Riders.Settings;

    public class InstantRideDetail
    {
        public InstantRideInfoData Info { get; }

        public VirtualRiderSettings VirtualLeaderSettings { get; }

        public InstantRideDetail(InstantRideInfoData infoData, VirtualRiderSettings riderSettings)
        {
            Info = infoData ?? throw new ArgumentNullException(nameof(infoData));

            VirtualLeaderSettings = riderSettings ?? throw new ArgumentNullException(nameof(riderSettings));
        }
    }
}
