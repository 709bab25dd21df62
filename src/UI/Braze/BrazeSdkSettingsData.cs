/*
 * Settings for starting the SDK: ApiKey and SdkEndpoint are marked NonSerialized, and the other
 * fields carry DataMember names for JSON.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.UI.Braze
{
    public class BrazeSdkSettingsData
    {
        [NonSerialized]
        public string ApiKey;

        [NonSerialized]
        public string SdkEndpoint;

        [DataMember(Name = "minTriggerIntervalInSeconds")]
        public int? MinTriggerInterval;

        [DataMember(Name = "enableLogging")]
        public bool EnableLogging;

        /// <summary>
        /// 3 * 60 * 60 = 10800 seconds.
        /// </summary>
        [DataMember(Name = "sessionTimeoutInSeconds")]
        public int SessionTimeout = 3 * 60 * 60; // 3h

        [DataMember(Name = "localization")]
        public string Localization;
    }
}
