/*
 * Holds a bike's weight plus two slope-keyed curves, a CdA multiplier and a power-transmission
 * multiplier. They come either from stored data or from fixed road and time-trial defaults, and
 * the class ranks weight and aero on a 1 to 5 scale.
 */
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Training.Physics
{
    public class BikePhysicalModelProperties {
        private const double DefaultRoadWeight = 7.5;
        private const double DefaultTTWeight = 9.5;

        public double Weight { get; set; }
        public LinearSpline Cda { get; set; }
        public LinearSpline Pte { get; set; }

        public BikePhysicalModelProperties(PhysicalPropertiesData data)
        {
            Weight = data.Weight;

            Cda = new LinearSpline();
            // Points are added in data order. RiderPhysics clamps slopes to the spline's first and
            // last x, so the end points also cover steeper or lower slopes.
            data.CdaSpline.ForEach(p => Cda.AddPoint(p.Slope, p.Value) );

            Pte = new LinearSpline();
            data.PteSpline.ForEach(p => Pte.AddPoint(p.Slope, p.Value));
        }

        private BikePhysicalModelProperties(double weight, LinearSpline cda, LinearSpline pte)
        {
            Weight = weight;
            Cda = cda;
            Pte = pte;
        }

        /// <summary>
        /// Each access builds a new instance with new splines, so a caller that alters one default
        /// does not affect later ones.
        /// </summary>
        public static BikePhysicalModelProperties DefaultRoad { get { return new BikePhysicalModelProperties(DefaultRoadWeight, DefaultRoadCda, DefaultRoadPte); } }
        public static BikePhysicalModelProperties DefaultTT { get { return new BikePhysicalModelProperties(DefaultTTWeight, DefaultTTCda, DefaultTTPte); } }

        /// <summary>
        /// Multiplier on the rider's base CdA that rises with slope. At 0.06 or steeper it stays at
        /// 1.4375.
        /// </summary>
        private static LinearSpline DefaultRoadCda 
        { 
            get
            {
                LinearSpline spline = new LinearSpline();
                spline.AddPoint(0, 1.2708);      
                spline.AddPoint(0.03, 1.3542);
                spline.AddPoint(0.06, 1.4375);
                return spline;
            }
        }

        private static LinearSpline DefaultRoadPte { get { LinearSpline spline = new LinearSpline(); spline.AddPoint(0, 1); return spline; } }
        private static LinearSpline DefaultTTCda
        {
            get
            {
                LinearSpline spline = new LinearSpline();
                spline.AddPoint(0, 1);      
                spline.AddPoint(0.03, 1.1458);
                spline.AddPoint(0.06, 1.4375);
                return spline;
            }
        }

        private static LinearSpline DefaultTTPte
        {
            get
            {
                LinearSpline spline = new LinearSpline();
                // Starts at slope 0.03, so flatter or downhill slopes clamp to an efficiency of 1.
                // Slopes of 0.08 and up give 0.94.
                spline.AddPoint(0.03, 1);
                spline.AddPoint(0.05, 0.98);
                spline.AddPoint(0.08, 0.94);
                return spline;
            }
        }

        /// <summary>
        /// Lighter bikes rank higher: the 7.5 kg road default gives 3 and the 9.5 kg TT default
        /// gives 1.
        /// </summary>
        public int WeightRank {
            get {
                if (Weight < 6.6) return 5;
                if (Weight < 7.1) return 4;
                if (Weight < 7.6) return 3;
                if (Weight < 8.1) return 2;
                return 1;
            }
        }

        /// <summary>
        /// Reads the CdA multiplier at slope 0. The road default's 1.2708 ranks 1 and the TT
        /// default's 1 ranks 5.
        /// </summary>
        public int AeroRank
        {
            get {
                double cda = Cda.YAt(0);
                if (cda <= 1) return 5;
                if (cda <= 1.1) return 4;
                if (cda <= 1.2) return 3;
                if (cda <= 1.25) return 2;
                return 1;
            }
        }
    }
}
