/*
 * Holds the user's preset ids. The list starts out empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarPresetsData
    {
        [DataMember(Name = "presets")]
        public List<string> Presets { get; set; } = new List<string>();
    }
}
