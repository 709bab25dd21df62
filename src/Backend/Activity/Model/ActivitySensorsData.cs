/*
 * Groups the per-device sensor records with the address lists for each data role.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ActivitySensorsData
    {
        [DataMember(Name = "sensorsList")]
        public List<SensorData> Sensors;

        [DataMember(Name = "sources")]
        public SourcesData Sources;
    }
}
