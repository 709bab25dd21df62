/*
 * Backs the About screen. Awake gathers the update manager, the URL provider, the misc API manager
 * and the sibling AboutScreenBase component, and Start then fills the screen's customer care data
 * from a cached value or, if there is none, from an asynchronous fetch. The update properties all
 * fold to false when no update manager was resolved or updating is unsupported, so the view can
 * read them without null checks. The deactivate-account action tries an authenticated URL first
 * and falls back to the public one on any exception.
 */
using System;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using Caliburn.Micro;
using Sydenor.UI.Update;

namespace Sydenor.UI.Menu
{
    public class AboutScreenController : AppScreenController
    {
        private AppVersionManager updater;
        private SydenorComUrlProvider urlProvider;
        private MiscApiManager miscApiManager;
        private AboutScreenBase screen;

        /// <summary>
        /// Is false when IoC returned no manager; the three properties below test this first and
        /// short-circuit, so they never dereference a null updater.
        /// </summary>
        public bool UpdateSupported => updater?.UpdateSupported ?? false;
        public bool UpdateCheckInProgress => UpdateSupported && updater.CheckInProgress;
        public bool UpdateDownloaded => UpdateSupported && updater.IsUpdateInfoDownloaded;
        /// <summary>
        /// Is false whenever updates are unsupported, so such a build never reads as up to date.
        /// </summary>
        public bool IsApplicationUpToDate => UpdateSupported && !updater.IsNewVersionAvailable;
        public string Version { get; private set; }

        public Uri DeactivateAccountPublicUrl =>
            urlProvider.GetPublicUrl(SydenorComPublicUrl.DeactivateAccount);

        public static void OpenSydenorWeb()
        {
            UIUtils.OpenUrl("https://links.example/app-home");
        }

        protected override void Awake()
        {
            base.Awake();
            // Must be set before Start runs WaitForCustomerCareDataAndFill, which writes into this
            // screen.
            screen = GetComponent<AboutScreenBase>();
            SetCrashHandlerScreenName("about");
            updater = IoC.Get<AppVersionManager>();
            Version = IoC.Get<PlatformMethods>().GetApplicationVersionWithBuild();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            miscApiManager = IoC.Get<MiscApiManager>();
        }

        protected override void Start()
        {
            base.Start();
            WaitForCustomerCareDataAndFill();
        }

        private async void WaitForCustomerCareDataAndFill()
        {
            // The cached contact is tried first and the out value is discarded; only a null cache
            // leads to the network call below.
            var cache = miscApiManager.GetCustomerCareContact(out _);
            var customerCareData = cache ?? await miscApiManager.GetCustomerCareContactAsync();

            screen.FillCustomerCareData(customerCareData);
        }

        public void ForceCheckForUpdate()
        {
            updater?.ForceCheckForUpdate();
        }

        public void OpenUpdateScreenOrStore()
        {
            // Nothing can be opened until update info exists.
            if (!UpdateSupported || updater.UpdateInfo == null) return;

            // CdnInstallation updates go through the in-app UpdateScreen; any other update opens
            // the URL from the update info.
            if (updater.UpdateInfo.CdnInstallation)
            {
                ScreensController.Push(UIRect.Create<UpdateScreen>());
                return;
            }

            UIUtils.OpenUrl(updater.UpdateInfo.Url);
        }

        public static void OpenThirdPartyLibraries()
        {
            UIUtils.OpenUrl("https://links.example/third-party-libraries");
        }

        public async void OpenDeactivateAccountUrl()
        {
            try
            {
                // The catch also covers a failure in OpenUrl itself, so any error in fetching or
                // opening the authenticated URL drops to the public deactivate URL.
                UIUtils.OpenUrl(await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.DeactivateAccount));
            }
            catch
            {
                UIUtils.OpenUrl(DeactivateAccountPublicUrl);
            }
        }
    }
}
