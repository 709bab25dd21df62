/*
 * Deserialized from the page's initialization report; SdkReady decides whether the JavaScript
 * adapter becomes Ready or InitializationFailed.
 */
using System.Runtime.Serialization;

namespace Sydenor.UI.Braze.Data
{
    #region BrazeJsSdkInfoData

    public class BrazeJsSdkInfoData
    {
        #region Variables

        [DataMember(Name = "sdkReady")]
        public bool SdkReady;

        [DataMember(Name = "pushNotificationSupported")]
        public bool PushNotificationSupported;

        [DataMember(Name = "inAppMessagedSubscriptionId")]
        public string InAppMessagedSubscriptionId;

        #endregion
    }

    #endregion
}
