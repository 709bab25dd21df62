/*
 * Holds a badge's id, title and url, each given a data-member name for serialization.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career
{
    [System.Serializable]
    public class CareerBadgeData
    {
        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "title")]
        public string Title;

        [DataMember(Name = "url")]
        public string Url;
    }
}
