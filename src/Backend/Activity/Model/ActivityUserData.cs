/*
 * Serializable snapshot of the rider's data for one activity. It includes both the user's FTP and
 * the separate career FTP, plus zone bounds and the device id.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ActivityUserData
    {
        [DataMember(Name = "id")]
        public int UserId;

        [DataMember(Name = "FTP")]
        public double Ftp;

        [DataMember(Name = "careerFtp")]
        public double CareerFtp;

        [DataMember(Name = "weightKg")]
        public double Weight;

        [DataMember(Name = "zones")]
        public ZonesData Zones;

        [DataMember(Name = "deviceId")]
        public string DeviceId;
    }
}
