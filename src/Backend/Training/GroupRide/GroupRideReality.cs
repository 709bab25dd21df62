namespace Sydenor.Backend.Training.GroupRide
{
    /// <summary>
    /// Represents reality level of a GroupRide based.
    /// Used by magnet force algorithm to compute desired riding resistance.
    /// </summary>
    public class GroupRideReality
    {
        /// <summary>
        /// The coefficient is expected to come from the force reduction spline; the time gap is in
        /// seconds with the sign convention described below.
        /// </summary>
        public GroupRideReality(double timeGap, double forceReductionCoefficient, bool gapEstimated)
        {
            TimeGap = timeGap;
            ForceReductionCoefficient = forceReductionCoefficient;
            GapEstimated = gapEstimated;
        }

        /// <summary>
        /// Create default GroupRideReality. Used when we can't compute actual value.
        /// </summary>
        public static GroupRideReality CreateDefault()
        {
            // Zero gap with coefficient 1.0 leaves resistance unscaled, and the gap is marked as
            // estimated.
            return new GroupRideReality(0.0, 1.0, true);
        }

        /// <summary>
        /// Force reduction coefficient as defined by spline.
        /// </summary>
        public double ForceReductionCoefficient { get; }

        /// <summary>
        /// Time gap, can be positive (we are ahead leader) or negative (leader is ahead of us).
        /// </summary>
        public double TimeGap { get; }

        /// <summary>
        /// True when the gap was not computed from two close leader samples.
        /// </summary>
        public bool GapEstimated { get; }

        /// <summary>
        /// GroupRide magnet reality level.
        /// </summary>
        public int RealityLevel => (int)(100.0 * ForceReductionCoefficient);
    }
}
