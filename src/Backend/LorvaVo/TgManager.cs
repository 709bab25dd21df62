/*
 * Holds the login and subscription state and the user profile values that the app checks before
 * starting, and uploads finished activities. The state pair is computed once, at type
 * initialisation, either from configured fake values or from lookups that log a warning and return
 * Unknown or false; every static check reads that pair. The profile accessors return fixed guest
 * values when the status is B2BNotLogged, and otherwise throw NotSupportedException. Instances
 * take a request manager and a build config from the IoC container when none is passed, and
 * SendTgActivityAsync turns an ActivityData into a request that is sent on the service-request
 * queue.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.LorvaVo.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.Backend.LorvaVo {
    [UsedImplicitly]
    public class TgManager {

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Read once, when the type is initialised, and sent as DeviceId with every activity
        /// upload.
        /// </summary>
        private static readonly string DeviceSerialNumber = SystemInfo.deviceUniqueIdentifier;

        /// <summary>
        /// Set by its initialiser on first use of the type, and never reassigned, so later changes
        /// to the fake settings in AppConfig do not reach it.
        /// </summary>
        public static TgSubscriptionStatusData TgSubscriptionStatus { get; } = InitializeSubscription();
        private readonly HttpRequestManager requestManager;
        private readonly IBuildConfig buildConfig;

        /// <summary>
        /// Asks a logger for its debug flag on each read, rather than caching the value.
        /// </summary>
        private static bool Debug => SydenorLogger.GetLogger()
            .IsDebugEnabled;

        /// <summary>
        /// Each optional argument falls back to the IoC container, which lets tests pass their own
        /// instances.
        /// </summary>
        public TgManager(HttpRequestManager requestManager = null, IBuildConfig config = null) {
            this.requestManager = requestManager ?? Caliburn.Micro.IoC.Get<HttpRequestManager>();
            buildConfig = config ?? Caliburn.Micro.IoC.Get<IBuildConfig>();
            InitializeHelper();
            SetDebug(Debug);
        }

        /// <summary>
        /// A B2B guest with an active subscription may start with no further checks. Otherwise the
        /// login status must be valid; only then is IsUserValid evaluated, because &amp;&amp;
        /// short-circuits.
        /// </summary>
        public static bool CanStartApp() {
            if (IsB2BGuest() && TgSubscriptionStatus.SubscriptionActive) {
                return true;
            }
            return IsLoginValid() && IsUserValid();
        }

        /// <summary>
        /// Both the id and the email must contain non-whitespace text.
        /// </summary>
        public static bool IsUserValid()
        {
            return !string.IsNullOrWhiteSpace(UserId()) && !string.IsNullOrWhiteSpace(UserEmail());
        }

        /// <summary>
        /// Being async, the method captures this exception into the returned task instead of
        /// throwing at the call.
        /// </summary>
        public async Task<OAuth2Token> RequestOAuth() {
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public async Task<OAuth2Token> RequestSavedUserOAuth(UserData userData) {
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static string UserEmail() {
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        /// <summary>
        /// Only a B2B guest gets a value here; every other status throws.
        /// </summary>
        public static UserGender UserGender() {
            if (IsB2BGuest()) {
                return User.UserGender.Male;
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static UnitSystem UserUnits() {
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static string UserId() {
            // B2B guests share a fixed placeholder id, and that id is not taken from the activity
            // data.
            if (IsB2BGuest()) {
                return "anonymousguest@mail.example";
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static string UserName() {
            if (IsB2BGuest()) {
                return "";
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static string UserSurname() {
            if (IsB2BGuest()) {
                return "";
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static string UserNickname() {
            if (IsB2BGuest()) {
                return "GUEST";
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        public static int UserWeight() {
            if (IsB2BGuest()) {
                return 75;
            }
            throw new System.NotSupportedException("Operation not supported on this platform");
        }

        /// <summary>
        /// Outside the Lorvavo app build this always yields Unknown and false. Inside it, a
        /// non-null FakeTgLogin overrides the login status, and otherwise the real lookup is used,
        /// which currently returns Unknown. For example, with FakeTgLogin set to B2BNotLogged and
        /// FakeTgSubscription true, the result is B2BNotLogged with an active subscription, so
        /// CanStartApp returns true.
        /// </summary>
        static TgSubscriptionStatusData InitializeSubscription() {
            if (SystemConfig.IsLorvavoAppMacro) {
                TgSubscriptionStatusData data = new TgSubscriptionStatusData();
                if (AppConfig.FakeTgLogin != null) {
                    data.TgLoginStatus = AppConfig.FakeTgLogin.GetValueOrDefault();
                }
                else {
                    data.TgLoginStatus = RealLoginStatus();
                }

                // A true fake setting forces the subscription active; a false one defers to
                // RealSubscriptionStatus, which returns false.
                data.SubscriptionActive = AppConfig.FakeTgSubscription ? AppConfig.FakeTgSubscription : RealSubscriptionStatus();
                return data;
            }
            return new TgSubscriptionStatusData {
                TgLoginStatus = TgLoginStatus.Unknown,
                SubscriptionActive = false
            };
        }
        
        private static void InitializeHelper()
        {
        }

        public static void Bt() { }

        public static void Volume() { }

        private static void SetDebug(bool debugEnabled) { }

        /// <summary>
        /// Logs a warning and returns Unknown; it makes no network or platform call.
        /// </summary>
        private static TgLoginStatus RealLoginStatus()
        {
            Log.Warn(
                $"Cannot use Real Lorvavo login status, using {TgLoginStatus.Unknown} instead.");
            return TgLoginStatus.Unknown;
        }

        private static bool RealSubscriptionStatus()
        {
            Log.Warn("Cannot use Real Lorvavo subscription, using false instead.");
            return false;
        }

        /// <summary>
        /// Only B2CAdmin, B2CSharing and B2BLogged count as logged in; Unknown, B2CNotLogged and
        /// B2BNotLogged do not.
        /// </summary>
        public static bool IsLoginValid()
        {
            return TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2CAdmin ||
                   TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2CSharing ||
                   TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BLogged;
        }

        public static bool IsB2BGuest()
        {
            return TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BNotLogged;
        }

        /// <summary>
        /// True for both B2B statuses, whether logged in or not, unlike IsB2BGuest.
        /// </summary>
        public static bool IsB2B()
        {
            return TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BNotLogged ||
                   TgSubscriptionStatus.TgLoginStatus == TgLoginStatus.B2BLogged;
        }

        /// <summary>
        /// A null activity is ignored without logging, and the returned task completes normally.
        /// </summary>
        public async Task SendTgActivityAsync(ActivityData ad) {
            if (ad == null) {
                return;
            }

            try {
                TgActivityRequestData requestData = new TgActivityRequestData {
                    Distance = ad.TraveledDistanceInMetres,
                    Start = ad.StartTimeUtc,
                    End = ad.StartTimeUtc.AddSeconds(ad.ElapsedTimeInSeconds),
                    ActivityDuration = (int) ad.MovingTimeInSeconds,
                    DeviceId = DeviceSerialNumber,
                    UserId = ad.User.UserId,
                    Ascent = ad.ElevationGainInMetres,
                    ActivityType = ad.ActivityType,
                    IsB2B = IsB2BGuest()
                };

                // RouteId is copied only when the activity has one; otherwise the request keeps
                // its own default.
                if (ad.RouteId != null) {
                    requestData.RouteId = ad.RouteId.Value;
                }

                // A fresh operation is built for each upload, and its built-in retry policy
                // applies while it is sent on the ServiceRequests queue.
                await new SendTgActivityApiOperation(requestData).SendAsync(requestManager, QueueId.ServiceRequests);
            }
            catch (System.Exception e) {
                Log.Error(e, "TG activity can not be sent");
            }
        }
    }
}
