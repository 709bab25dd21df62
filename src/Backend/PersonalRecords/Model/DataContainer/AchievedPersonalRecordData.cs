/*
 * Holds one achieved record value and when it was set; the DataMember names map both properties to
 * lowercase serialized keys.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.PersonalRecords.Model.DataContainer
{
    public class AchievedPersonalRecordData
    {
        [DataMember(Name = "value")]
        public double Value { get; set; }
        [DataMember(Name = "dateTime")]
        public DateTime DateTime { get; set; }
    }
}
