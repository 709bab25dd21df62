/*
 * Opens the Zendesk support view for the current user and keeps it going while this component
 * runs. Awake loads the Zendesk prefab, writes the app settings and screen tags onto it so the
 * instance created from it carries them, and instantiates it. Update polls until the SDK reports
 * it is initialised, then sets an anonymous identity from the user's email and username, opens
 * support, and suspends navigation, sounds and escape-closing. After that it refreshes the page
 * every 30 seconds. Once the support canvas is hidden, it restores the suspended settings and
 * stops.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Sounds;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Video.Layers.VideoPlayers;
using UnityEngine;
using Zendesk.Internal.Models.Common;
using Zendesk.UI;

namespace Sydenor.UI
{
    public class ZendeskController : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Interval between page refreshes while support is open.
        /// </summary>
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(30);

        private GameObject zendeskGo;
        private ZendeskMain zendesk;

        private bool isInit;

        private IUserManager userManager;

        private IClock clock;

        /// <summary>
        /// Clock time of the last refresh, compared with RefreshInterval in Update.
        /// </summary>
        private TimeSpan lastRefreshed;

        /// <summary>
        /// Values saved by SetupNavigation(false) and written back by SetupNavigation(true); they
        /// stay false until a save happens.
        /// </summary>
        private bool navigationEnabledOnInit;
        private bool soundEnabledOnInit;
        private bool escapeEnabledOnInit;
        
        /// <summary>
        /// True once support was opened and its canvas was then deactivated, which is taken as the
        /// user closing it.
        /// </summary>
        private bool IsZendeskCanceled => isInit && !zendesk.zendeskUI.zendeskCanvas.activeSelf;

        private void Awake()
        {
            userManager = IoC.Get<IUserManager>();
            clock = IoC.Get<IClock>();

            Initialize();
        }

        void OnDestroy()
        {
            // The instantiated support object has no parent, so it is not a child of this one and
            // is destroyed explicitly.
            Destroy(zendeskGo);
        }
        private void Initialize()
        {
            // Update waits for the SDK while this is false.
            isInit = false;

            try
            {
                var resource = Resources.Load<GameObject>("Zendesk/Zendesk");

                // Don't use prefab texture, 
                // so set useZendeskUIButtons false because this script get right texture from 'img' value
                resource.GetComponent<ZendeskUI>().useZendeskUIButtons = false;
                
                // Settings are written to the loaded prefab before instantiating, so the copy
                // starts with them.
                var zendeskMain = resource.GetComponent<ZendeskMain>();
                zendeskMain.appId = AppConfig.ZendeskAppId;
                zendeskMain.clientId = AppConfig.ZendeskClientId;
                zendeskMain.zendeskUrl = AppConfig.ZendeskUrl;
                zendeskMain.commonTags = GetCommonTags();

                zendeskGo = Instantiate(resource);

                zendesk = zendeskGo.GetComponent<ZendeskMain>();
            }
            catch (Exception e)
            {
                // On failure zendesk stays unassigned and the error is only logged.
                Log.Error(e, "Zendesk init failed: " + e.Message);
            }
        }

        /// <summary>
        /// Returns a comma-separated tag list, for example "sydenor_app,connect_sensor" on the
        /// scan-devices screens.
        /// </summary>
        private string GetCommonTags()
        {
            var tags = new List<string> {"sydenor_app"};
            var parentScreen = GetComponentInParent<UIScreen>();

            if (parentScreen == null)
            {
                return string.Join(",", tags);
            }

            // Matches by the GameObject name of the nearest UIScreen on this object or its
            // parents; any other name keeps only the base tag.
            switch (parentScreen.name)
            {
                case "CyclingPairedDevicesScreenDesktop":
                case "CyclingPairedDevicesScreenMobile":
                    tags.Add("cycling_devices");
                    break;
                case "ScanDevicesScreenDesktop":
                case "ScanDevicesScreenMobile":
                    tags.Add("connect_sensor");
                    break;
            }
            return string.Join(",", tags);
        }
        
        void Update()
        {
            if (!isInit)
            {
                // Polls each frame until the SDK finishes its own initialisation.
                if (zendesk.InitialisationStatus == InitialisationStatus.Initialised)
                {
                    var user = userManager.GetUser();
                    zendesk.SetAnonymousIdentity(user.Email, user.Username);
                        
                    ShowZendesk();

                    // The refresh timer starts when support opens.
                    lastRefreshed = clock.Now;
                    isInit = true;
                }
            }
            else
            {
                if (IsZendeskCanceled)
                {
                    // Restores navigation, sounds and escape handling before leaving.
                    SetupNavigation(true);

                    this.Destroy(false);
                    return;
                }

                // refresh every 30 sec
                if (clock.Now - lastRefreshed > RefreshInterval)
                {
                    // Refreshes at most once per frame, and only after more than 30 seconds since
                    // the last refresh.
                    zendesk.zendeskUI.RefreshPage();
                    lastRefreshed = clock.Now;
                }
            }
        }

        private void ShowZendesk()
        {
            try
            {
                zendesk.zendeskUI.OpenSupport("");

                // Navigation is suspended only when opening support did not throw; on an error,
                // Update still marks the controller initialised.
                SetupNavigation(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "zendesk support problem:" + e.Message);
            }
        }

        private void SetupNavigation(bool enabledNavigation)
        {
            // UINavigation and UIScreen are looked up on this GameObject and the sounds controller
            // anywhere in the scene; each missing one is skipped.
            var uiNavigation = GetComponent<UINavigation>();
            if (uiNavigation != null)
            {
                if (enabledNavigation)
                {
                    uiNavigation.enabled = navigationEnabledOnInit;
                }
                else
                {
                    // Saves the current state before disabling, so the later restore returns each
                    // part to what it was rather than to enabled.
                    navigationEnabledOnInit = uiNavigation.enabled;
                    uiNavigation.enabled = false;
                    uiNavigation.Deselect();
                }
            }

            var soundsController = FindObjectOfType<SoundsController>();
            if (soundsController != null)
            {
                if (enabledNavigation)
                {
                    soundsController.enabled = soundEnabledOnInit;
                }
                else
                {
                    soundEnabledOnInit = soundsController.enabled;
                    soundsController.enabled = false;
                }
            }
            
            var uiscreen = GetComponent<UIScreen>();

            if (uiscreen == null)
            {
                return;
            }

            if (enabledNavigation)
            {
                uiscreen.CloseOnEscape = escapeEnabledOnInit;
            }
            else
            {
                escapeEnabledOnInit = uiscreen.CloseOnEscape;
                uiscreen.CloseOnEscape = false;   
            }
        }
    }
}
