/*
 * A user's avatar setup: the chosen preset id plus the list of parts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarSetup
    {
        public UserAvatarSetup()
        {
            // Parts is set here, so a new setup starts with an empty list rather than null.
            Parts = new List<AvatarPart>();
        }

        [DataMember(Name = "presetId")]
        public string PresetId { get; set; }
        
        [DataMember(Name = "parts")]
        public List<AvatarPart> Parts { get; set; }
    }
}
