/*
 * Describes per-platform version data: latest and minimal versions, an install URL and release
 * notes, grouped by platform key in the result read from app-versions.json.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Updater.Api
{
    public class CdnVersionInfo
    {
        [DataMember(Name = "latest_version")]
        public string LatestVersion { get; set; }

        [DataMember(Name = "minimal_version")]
        public string MinimalVersion { get; set; }

        [DataMember(Name = "install_url")]
        public string InstallUrl { get; set; }

        /// <summary>
        /// Unlike the collections in CdnFeatureInfo, this has no default value, so it stays null
        /// unless it is set.
        /// </summary>
        [DataMember(Name = "release_notes")]
        public Dictionary<string, List<string>> ReleaseNotes { get; set; }
    }

    public class CdnVersionInfoResult
    {
        public const string ApiPath = "app-versions.json";

        [DataMember(Name = "ios")]
        public CdnVersionInfo IOs { get; set; }
        [DataMember(Name = "windows")]
        public CdnVersionInfo Windows { get; set; }
        [DataMember(Name = "tvos")]
        public CdnVersionInfo TvOs { get; set; }
        [DataMember(Name = "android")]
        public CdnVersionInfo Android { get; set; }
        [DataMember(Name = "macos")]
        public CdnVersionInfo Osx { get; set; }
        /// <summary>
        /// The JSON key "lorvavo" maps to the property TG; both names are used as they stand.
        /// </summary>
        [DataMember(Name = "lorvavo")]
        public CdnVersionInfo TG { get; set; }
    }
}
