// Stand-in for the Zendesk support SDK (Zendesk.UI, Zendesk.Internal.Models.Common): the
// support service cannot be reached here, so initialisation ends as failed and the support
// page is never shown.
using UnityEngine;
using Zendesk.Internal.Models.Common;

namespace Zendesk.Internal.Models.Common
{
    public enum InitialisationStatus
    {
        Uninitialised,
        Initialised,
        Failed
    }
}

namespace Zendesk.UI
{
    /// <summary>
    /// The SDK's entry component, set up from the prefab's fields.
    /// </summary>
    public class ZendeskMain : MonoBehaviour
    {
        public string appId;
        public string clientId;
        public string zendeskUrl;
        public string commonTags;
        public ZendeskUI zendeskUI;

        public InitialisationStatus InitialisationStatus { get; private set; } = InitialisationStatus.Uninitialised;

        /// <summary>
        /// Initialisation needs the support service, which is unreachable.
        /// </summary>
        private void Start()
        {
            InitialisationStatus = InitialisationStatus.Failed;
        }

        public void SetAnonymousIdentity(string email, string name)
        {
        }
    }

    /// <summary>
    /// The support window: a canvas that is shown while support is open.
    /// </summary>
    public class ZendeskUI : MonoBehaviour
    {
        public bool useZendeskUIButtons;
        public GameObject zendeskCanvas;

        public void OpenSupport(string section)
        {
            if (zendeskCanvas != null)
            {
                zendeskCanvas.SetActive(true);
            }
        }

        public void RefreshPage()
        {
        }
    }
}
