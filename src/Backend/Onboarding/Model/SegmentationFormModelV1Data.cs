/*
 * Data sent for version 1 of the segmentation form. Each property holds one answer's text under
 * its DataMember name.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public class SegmentationFormModelV1Data
    {
        [DataMember(Name = "sport")] public string Sport { get; set; }

        [DataMember(Name = "timeSpentPerWeek")]
        public string TimeSpentPerWeek { get; set; }

        [DataMember(Name = "expectedValue")] public string ExpectedValue { get; set; }
    }
}
