/*
 * Serialized record of one connected device, filled by FillSensorData.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    public class SensorData
    {
        [DataMember(Name = "id")] public string Id;
        [DataMember(Name = "name")] public string DeviceName;
        /// <summary>
        /// Integer values of the attributes the device supports.
        /// </summary>
        [DataMember(Name = "attrs")] public int[] Attributes;
        [DataMember(Name = "protocol")] public string Protocol;
        /// <summary>
        /// Set when the device can act as a controllable cycling source.
        /// </summary>
        [DataMember(Name = "trainer")] public bool IsTrainer;
        /// <summary>
        /// -1 when the device reports no battery level.
        /// </summary>
        [DataMember(Name = "battery")] public int Battery;
        [DataMember(Name = "manufacturer")] public string Manufacturer;
        [DataMember(Name = "model")] public string Model;
        [DataMember(Name = "serial")] public string Serial;
        [DataMember(Name = "hwRev")] public string HwRevision;
        [DataMember(Name = "swRev")] public string SwRevision;
        [DataMember(Name = "location")] public string Location;
    }
}
