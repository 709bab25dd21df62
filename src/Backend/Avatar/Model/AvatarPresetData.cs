/*
 * Describes a preset avatar under its serialized field names: id, texts, icon, gender, whether it
 * is the default for that gender, colorable categories, colours, the parts it consists of, and
 * price. Both lists start out empty rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarPresetData : IAvatarSetupListData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        [DataMember(Name = "title")]
        public string Title { get; set; }
        
        [DataMember(Name = "description")]
        public string Description { get; set; }
        
        [DataMember(Name = "iconUrl")]
        public string IconUrl { get; set; }
        
        [DataMember(Name = "gender")]
        public string Gender { get; set; }
        
        [DataMember(Name = "defaultForGender")]
        public bool DefaultForGender { get; set; }
        
        [DataMember(Name = "colorableCategories")]
        public List<string> ColorableCategories { get; set; } = new List<string>();
        
        [DataMember(Name = "availableColors")]
        public AvatarColorsData AvailableColors { get; set; }
        
        /// <summary>
        /// WithPreset builds a new list by calling DeepCopy on each of these parts, so adding or
        /// removing parts in the built setup leaves this list unchanged.
        /// </summary>
        [DataMember(Name = "parts")]
        public List<AvatarPart> Parts { get; set; } = new List<AvatarPart>();
        
        [DataMember(Name = "price")]
        public int? Price { get; set; }
        
        /// <summary>
        /// Owned is the only property here without a DataMember attribute.
        /// </summary>
        public bool Owned { get; set; }
    }
}
