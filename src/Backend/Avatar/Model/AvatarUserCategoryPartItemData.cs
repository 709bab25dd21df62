/*
 * Pairs a category id with the parts that are compatible with it. The parts list starts out empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarUserCategoryPartItemData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        [DataMember(Name = "compatibleParts")]
        public List<CompatiblePartData> CompatibleParts { get; set; } = new List<CompatiblePartData>();
    }
}
