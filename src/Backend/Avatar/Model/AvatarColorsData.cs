/*
 * Palette for a part: a list of color strings, plus a flag read from colorGradient that marks it
 * as a gradient.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Utils;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarColorsData
    {
        [DataMember(Name = "colorGradient")]
        public bool IsGradient { get; set; }
        [DataMember(Name = "colors")]
        public List<string> Colors { get; set; }
    }
}
