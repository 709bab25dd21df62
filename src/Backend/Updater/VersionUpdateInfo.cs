/*
 * Holds update information: the latest and minimal versions, an install URL, description lines, a
 * CDN-installation flag and a timestamp, stored as JSON by VersionUpdateInfoDao.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Updater
{
    public class VersionUpdateInfo
    {
        public string LatestVersion { get; set; }

        public string MinimalVersion { get; set; }

        public string Url { get; set; }
        
        public List<string> Description { get; set; }
        
        public bool CdnInstallation { get; set; }
        
        public DateTime TimeStamp { get; set; }
    }
}
