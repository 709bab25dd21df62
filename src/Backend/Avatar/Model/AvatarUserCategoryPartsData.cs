/*
 * Holds a plain list of part ids, which starts out empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarUserCategoryPartsData
    {
        [DataMember(Name = "parts")]
        public List<string> Parts { get; set; } = new List<string>();
    }
}
