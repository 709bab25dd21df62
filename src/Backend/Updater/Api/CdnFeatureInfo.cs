/*
 * Holds the data read from features.json: an app version and a list of features, each with an
 * image URL, a deeplink URL and name and description maps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Updater.Api
{
    public class CdnFeatureInfo
    {
        [DataMember(Name = "image_url")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "deeplink_url")]
        public string DeeplinkUrl { get; set; }

        /// <summary>
        /// Name, Description and Features start as empty collections, so a freshly constructed
        /// object never holds null for them.
        /// </summary>
        [DataMember(Name = "name")] 
        public Dictionary<string, string> Name { get; set; } = new Dictionary<string, string>();

        [DataMember(Name = "description")]
        public Dictionary<string, string> Description { get; set; } = new Dictionary<string, string>();
    }
    
    public class CdnFeatureListResult
    {
        public const string ApiPath = "features.json";

        [DataMember(Name = "app_version")]
        public string AppVersion { get; set; }
        
        [DataMember(Name = "features_list")]
        public List<CdnFeatureInfo> Features { get; set; } = new List<CdnFeatureInfo>();
    }
}
