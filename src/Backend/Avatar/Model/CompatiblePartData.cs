/*
 * Marks one compatible part. The field partId maps to Id.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class CompatiblePartData
    {
        [DataMember(Name = "partId")]
        public string Id { get; set; }
        
        [DataMember(Name = "isDefault")]
        public bool IsDefault { get; set; }
    }
}
