/*
 * Serializable zone values for heart rate and power, in the user's zone order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ZonesData
    {
        [DataMember(Name = "hr")]
        public List<int> HrZones;
    
        [DataMember(Name = "pwr")]
        public List<int> PwrZones;
    }
}
