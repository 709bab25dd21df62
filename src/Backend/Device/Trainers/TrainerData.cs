using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Device.Trainers
{
    public class TrainerData : BaseData
    {
        public int TrainerId;

        public string Name;

        /// <summary>
        /// Polynomial coefficients in ascending power order, speed in km/h, as used by PowerCurve.
        /// </summary>
        public double[] PowerCurve;

        /// <summary>
        /// Trainer resistance level specification
        ///       One or more of comma-separated pairs equitation:
        ///           [speed]=R[resistance level], ..., 
        /// E.g. 24=R3, 32=R2, 40=R1
        /// </summary>
        public string ResistanceLevel;

        /// <summary>
        /// Virtual trainer class: SYDENOR, POWERMETER
        /// </summary>
        public string Class;

        public string Brand;
        public bool IsFeatured;
    }
}
