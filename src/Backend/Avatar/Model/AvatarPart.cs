/*
 * One chosen avatar part as serialized: its id, category, color string and locked flag, each under
 * a lowercase key.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarPart
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "category")] public string Category { get; set; }
        [DataMember(Name = "color")] public string Color { get; set; }
        [DataMember(Name = "locked")] public bool Locked { get; set; }
    }
}
