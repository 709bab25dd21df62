/*
 * Request body for a charge: the id of the resource being bought and its type, sent as resourceId
 * and resourceType.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class ChargeRequestData
    {
        [DataMember(Name = "resourceId")]
        public string ResourceId { get; set; }
        
        [DataMember(Name = "resourceType")]
        public ChargeRequestResourceType ResourceType { get; set; }
    }
}
