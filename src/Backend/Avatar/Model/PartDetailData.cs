/*
 * Full serialized detail of one avatar part: category and subcategory, physical properties,
 * related parts, price, display texts, gender, asset id and colours. Both dictionaries start out
 * empty, while PhysicalProperties stays null unless it is set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class PartDetailData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        [DataMember(Name = "category")]
        public string Category { get; set; }
        
        [DataMember(Name = "subcategory")]
        public string Subcategory { get; set; }

        [DataMember(Name = "physicalProperties")]
        public PhysicalPropertiesData PhysicalProperties { get; set; }
        
        /// <summary>
        /// Maps a key to a single default part id, taken from defaultChildParts.
        /// </summary>
        [DataMember(Name = "defaultChildParts")]
        public Dictionary<string, string> DefaultChildParts { get; set; } = new Dictionary<string, string>();
        
        /// <summary>
        /// Unlike DefaultChildParts, each key here maps to an array of part ids.
        /// </summary>
        [DataMember(Name = "compatibleParentParts")]
        public Dictionary<string, string[]> CompatibleParentParts { get; set; } = new Dictionary<string, string[]>();
        
        [DataMember(Name = "price")]
        public int? Price { get; set; }
        
        [DataMember(Name = "iconUrl")]
        public string IconUrl { get; set; }
        
        [DataMember(Name = "title")]
        public string Title { get; set; }
        
        [DataMember(Name = "description")]
        public string Description { get; set; }
        
        [DataMember(Name = "gender")]
        public string Gender { get; set; }
        
        /// <summary>
        /// The serialized field slug fills PartAssetId.
        /// </summary>
        [DataMember(Name = "slug")]
        public string PartAssetId { get; set; }

        [DataMember(Name = "availableColors")]
        public AvatarColorsData AvailableColors { get; set; }
    }
}
