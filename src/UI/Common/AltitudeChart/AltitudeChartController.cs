/*
 * Drives an altitude chart view and the route hash label shown on it. SetData stores the route and
 * unit system, hides the view when there is no route, and otherwise hands the route to the view
 * before starting the hash label update. The label always shows the first 8 characters of the
 * route's geometry and video hash. For AR routes it also shows a loading text, then either a
 * missing-file text or the first 8 characters of a hash of the AR file's bytes. User messages keep
 * UnitSystem current, and a settings change rebuilds the label from the stored route.
 */
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Sydenor.UI.Common.AltitudeChart
{
    public class AltitudeChartController : ViewController, IAltitudeChartController,
        Caliburn.Micro.IHandle<UserDataChangedMessage>,
        Caliburn.Micro.IHandle<UserSettingsChangedMessage>,
        Caliburn.Micro.IHandle<UserRefreshedMessage>
    {
        private Backend.AR.ARManager arManager;
        private IUserManager userManager;

        private RouteDetailData routeDetail;

        protected BaseAltitudeChartView altitudeChartView;

        public UnitSystem UnitSystem { get; set; }

        public bool SpectatorMode { get; set; }

        public System.Action<int> RiderPinClickedAction { get; set; }

        /// <summary>
        /// Read on every access from the current user, so a change in the user's rights takes
        /// effect at the next label update.
        /// </summary>
        public bool CanShowRouteHash => userManager.GetUser().CanShowRouteHash();

        protected override void Awake()
        {
            base.Awake();
            // The view and both services are resolved here, so SetData and the message handlers
            // must not run before Awake.
            altitudeChartView = GetComponent<BaseAltitudeChartView>();
            userManager = IoC.Get<IUserManager>();
            arManager = IoC.Get<Backend.AR.ARManager>();
        }

        public async virtual void SetData(RouteDetailData route, UnitSystem unitSystem, bool omniMode = false, bool timeTrial = false)
        {
            // The route is stored even when null, so a later settings message clears the hash
            // label instead of showing an old route.
            routeDetail = route;
            UnitSystem = unitSystem;

            if (route == null)
            {
                altitudeChartView.Hidden = true;
                return;
            }

            altitudeChartView.Hidden = false;

            altitudeChartView.SetRoute(route, timeTrial);

            // SetData is async void, so its caller continues as soon as ShowRouteHash first
            // awaits; the AR part of the label is filled in later.
            await ShowRouteHash(route);
        }

        private async Task ShowRouteHash(RouteDetailData route)
        {
            // Only the concrete AltitudeChartView has a hash label; other BaseAltitudeChartView
            // types return here without any change.
            if (!(altitudeChartView is AltitudeChartView chartView))
            {
                return;
            }

            // Any of three conditions clears the label: no route, a user not allowed to see
            // hashes, or the remote ShowRouteHash setting switched off.
            if (route == null || !this.CanShowRouteHash || !userManager.GetRemoteSettings().ShowRouteHash)
            {
                chartView.SetRouteHash(null);
                return;
            }

            // Substring(0, 8) throws ArgumentOutOfRangeException if the combined hash string is
            // shorter than 8 characters.
            string geoHash = route.GeoAndVideoHash().Substring(0, 8);
            if (route.RouteInfo.IsAr)
            {
                // The loading text is set before the await, so the geometry hash is visible while
                // the AR file is fetched.
                chartView.SetRouteHash($"AR: {I18n.Other.Get("routeHashLoadingLabel")} | Geom: {geoHash}");
                string arFile = await arManager.GetARFileAsync(route.RouteInfo, CancellationToken.None);

                if (arFile == null)
                {
                    chartView.SetRouteHash($"AR: {I18n.Other.Get("routeHashFileMissingLabel")} | Geom: {geoHash}");
                }
                else
                {
                    // The whole AR file is read synchronously, hashed, turned into a string and
                    // cut to its first 8 characters, matching the length of the geometry part.
                    string arHash = PeldaRia.Backend.Utils.InsecureHasher.Hash(File.ReadAllBytes(arFile)).BytesToString().Substring(0, 8);
                    chartView.SetRouteHash($"AR: {arHash} | Geom: {geoHash}");
                }
            }
            else
            {
                chartView.SetRouteHash($"AR: {I18n.Other.Get("routeHashNotArLabel")} | Geom: {geoHash}");
            }
        }

        public void Handle(UserDataChangedMessage message)
        {
            UpdateUnitSystem(message.Data.UnitSystem);
        }

        public void Handle(UserRefreshedMessage message)
        {
            UpdateUnitSystem(message.User.UnitSystem);
        }

        public async void Handle(UserSettingsChangedMessage message)
        {
            // Re-running with the stored route lets a change to the ShowRouteHash setting show or
            // clear the label without a new SetData call.
            await ShowRouteHash(routeDetail);
        }

        protected virtual void UpdateUnitSystem(UnitSystem unitSystem)
        {
            UnitSystem = unitSystem;
        }

        public void SetVisibility(bool visible)
        {
            // Sets Active, which is a separate property from the Hidden flag that SetData sets.
            this.altitudeChartView.Active = visible;
        }
    }
}
