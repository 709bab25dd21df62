/*
 * Physical properties of a part: a weight and two lists of spline points. Each point pairs a slope
 * with a value. Neither spline list has an initializer, so each stays null unless it is set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class LinearSplinePointData
    {
        /// <summary>
        /// The field slopePercent maps to Slope.
        /// </summary>
        [DataMember(Name = "slopePercent")]
        public double Slope { get; set; }

        [DataMember(Name = "value")]
        public double Value { get; set; }
    }
    
    public class PhysicalPropertiesData
    {
        [DataMember(Name = "weight")] 
        public double Weight { get; set; }

        [DataMember(Name = "cdaSplineParams")]
        public List<LinearSplinePointData> CdaSpline { get; set; }

        [DataMember(Name = "pteSplineParams")]
        public List<LinearSplinePointData> PteSpline { get; set; }
    }
}
