/*
 * Device addresses per data role. SetSensors fills cadence, resistance, heart rate and power, and
 * leaves Speed unassigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    public class SourcesData
    {
        [DataMember(Name = "cad")]
        public List<string> Cadence;

        [DataMember(Name = "spd")]
        public List<string> Speed;

        [DataMember(Name = "res")]
        public List<string> Resistance;

        [DataMember(Name = "hr")]
        public List<string> HeartRate;
        
        [DataMember(Name = "pwr")]
        public List<string> Power;
    }
}
