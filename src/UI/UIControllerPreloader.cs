/*
 * Shows a splash of background, logo and text while the app backend starts and the last user is
 * logged in, then hands control to a newly added UIController and removes itself. Start either
 * runs startup at once (when skipping in the editor) or fades the logo and text in. Update waits
 * for that fade, starts Init once, and starts the fade-out once Init has finished. Init boots the
 * backend, checks whether an app update is required, tries the saved login and loads mandatory
 * user data; a backend failure quits the app, while failures in the later steps are logged and
 * startup carries on. The flags isFadedIn, initializing, initialized and fadeOutStarted are the
 * shared state that orders these steps across frames.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.Analytics;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog;
using Sydenor.UI.Sounds;
using Sydenor.Utils;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zendesk.UI;
using Zendesk.Internal.Models.Common;
using I18n = Sydenor.UI.Localizations.I18n;
using ApplicationUtils = PeldaRia.Utils.ApplicationUtils;

namespace Sydenor.UI
{
    public class UIControllerPreloader : MonoBehaviourWithLog
    {
        /// <summary>
        /// When set and running in the editor, Start skips both fades and destroys the preloader as
        /// soon as Init completes.
        /// </summary>
        [SerializeField]
        private bool skipInEditor;

        /// <summary>
        /// GameObject that receives the UIController component once startup finishes.
        /// </summary>
        [SerializeField]
        private GameObject gameObjectToPlaceUIController;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Image logo;

        [SerializeField]
        private TextMeshProUGUI text;

        /// <summary>
        /// Length in seconds of each alpha tween; the tweens use real time, so the time scale does
        /// not affect them.
        /// </summary>
        [SerializeField]
        private float fadeDuration;

        /// <summary>
        /// Seconds waited after starting each fade stage before moving on; it is independent of
        /// fadeDuration, so a shorter delay lets stages overlap.
        /// </summary>
        [SerializeField]
        private float delay;

        /// <summary>
        /// Minimum real time in seconds between the end of the fade-in and the start of the
        /// fade-out, measured from fadeInTime.
        /// </summary>
        [SerializeField]
        private float minimumLogoDelay;

        private bool isFadedIn;

        private bool initialized;

        private bool initializing;

        private bool fadeOutStarted;

        /// <summary>
        /// Real time at which the fade-in finished, read by FadeOutCoroutine.
        /// </summary>
        private float fadeInTime;

        private void Awake()
        {
            // Refuses to start at all when the build still carries the test-app macro.
            if (SystemConfig.IsMpttAppMacro)
            {
                throw new ArgumentException("Needs to remove macro " +
                                            "MPTEST_APP" +
                                            " in build settings. Switch \"Sydenor/MPTT Build\" " +
                                            "in Unity editor menu.");
            }

            // Sets the starting colors for the fade-in; the tweens later change only the alpha
            // channel, so the RGB set here stays.
            logo.color = Colors.White0;

            var textColor = text.color;
            textColor.a = 0f;
            text.color = textColor;
        }

        private void Start()
        {
            if (skipInEditor && SystemConfig.IsEditor)
            {
                // Continues on the main-thread context so the Unity object is destroyed from the
                // main thread; no fade-out runs on this path.
                Init().ContinueWith(_ => DestroyPreloader(), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                StartCoroutine(FadeInCoroutine());
            }
        }

        private void Update()
        {
            // Nothing happens until FadeInCoroutine sets isFadedIn; FadeOutCoroutine clears it
            // again, which stops further checks here.
            if (!isFadedIn)
            {
                return;
            }

            if (!initializing)
            {
                // Init sets initializing before its first await, so this starts it only on the
                // first faded-in frame; the task is not awaited.
                Init().AsyncCall();
            }

            // initialized is set at the end of Init; fadeOutStarted keeps FadeOut from starting
            // twice.
            if (initialized && !fadeOutStarted)
            {
                FadeOut();
            }
        }

        private void FadeOut()
        {
            StartCoroutine(FadeOutCoroutine());
            fadeOutStarted = true;
        }

        private async Task Init()
        {
            initializing = true;

            try
            {
                AppBootstrapper.Init();
            }
            catch (Exception ex)
            {
                // On a backend failure the app quits with exit code -1 and initialized stays
                // false, so the splash never fades out.
                log.Fatal(ex, "Backend init failed: " + ex.StrictToString());
                ApplicationUtils.Quit(-1);
                return;
            }
            
            var loggedUser = await CheckAndLoginUser();

            // loggedUser is null when an update is required or the saved login failed, and
            // UIController receives it as is.
            gameObjectToPlaceUIController.AddComponent<UIController>().SetLoggedUser(loggedUser);

            initialized = true;
        }

        private async Task<LoggedUserInfo> CheckAndLoginUser()
        {
            // When an update is required, no login is attempted and a null user is returned.
            if (await TryIsAppUpdateRequired())
            {
                return null;
            }

            var user = await TryLoginLastLoggedUser();

            if (user != null)
            {
                // Mandatory data is loaded only for a logged-in user; its failure does not change
                // the returned user.
                await TryLoadMandatoryData();
            }

            return user;
        }

        private async Task<LoggedUserInfo> TryLoginLastLoggedUser()
        {
            var analyticsEventManager = IoC.Get<ILoginAnalyticsEventManager>();
            try
            {
                var user = await IoC.Get<ILoginManager>().LoginLastLoggedUser();
                if (user != null)
                {
                    // Analytics events are sent without awaiting, so they do not delay startup; a
                    // null user sends no event at all.
                    analyticsEventManager.SendLoginSucceededAsync(AuthType.UserId, user.Data).AsyncCall();
                }

                return user;
            }
            catch (Exception e)
            {
                // Any login exception becomes a failure event and a null result rather than
                // stopping startup.
                log.Error(e, "TryLoginLastLoggedUser failed: " + e.Message);
                analyticsEventManager.SendLoginFailedAsync(AuthType.UserId, e.ToAnalyticReasonMessage()).AsyncCall();
            }

            return null;
        }

        private async Task TryLoadMandatoryData()
        {
            try
            {
                await IoC.Get<UserContainer>().MandatoryDataInit(System.Threading.CancellationToken.None);
            }
            catch (Exception e)
            {
                log.Warn(e, "TryLoadMandatoryData failed: " + e.Message);
                // nothing to do, continue start up
            }
        }

        private async Task<bool> TryIsAppUpdateRequired()
        {
            try
            {
                var appVersionManager = IoC.Get<AppVersionManager>();
                // A flag that is already set answers without a network check.
                if (appVersionManager.IsRequiredUpdate)
                {
                    return true;
                }

                // Fresh cached info is used directly; otherwise a check runs, and only a check
                // returning true leads to reading the flag, else the method falls through to
                // false.
                if (appVersionManager.IsUpdateInfoFreshForStartup() ||
                    await appVersionManager.CheckForUpdateAsync(System.Threading.CancellationToken.None))
                {
                    return appVersionManager.IsRequiredUpdate;
                }
            }
            catch (Exception e)
            {
                // Errors while checking count as no update required.
                log.Warn(e, "TryIsAppUpdateRequired failed: " + e.Message);
                // nothing to do, continue start up
            }

            return false;
        }

        private System.Collections.IEnumerator FadeInCoroutine()
        {
            isFadedIn = false;

            // Waits three frames before starting the tweens.
            yield return null;

            yield return null;

            yield return null;

            // Logo and text tweens run in parallel as separate coroutines; this coroutine does not
            // wait for them.
            StartCoroutine(TweenAlphaCoroutine(logo, 0, 1, fadeDuration));

            StartCoroutine(TweenAlphaCoroutine(text, 0, 1, fadeDuration));

            // After delay seconds plus one more frame, the fade-in counts as finished and its time
            // is recorded.
            yield return new WaitForSeconds(delay);

            yield return null;

            fadeInTime = Time.realtimeSinceStartup;

            isFadedIn = true;
        }

        private System.Collections.IEnumerator FadeOutCoroutine()
        {
            isFadedIn = false;
            yield return null;

            // Holds the logo for at least minimumLogoDelay after the fade-in; for example, with
            // fadeInTime 5.0 and minimumLogoDelay 2, the fade-out starts once real time passes
            // 7.0.
            yield return new WaitUntil(() => Time.realtimeSinceStartup > fadeInTime + minimumLogoDelay);

            StartCoroutine(TweenAlphaCoroutine(text, 1, 0, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(logo, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);

            // The background fades only after the logo and text stage has had delay seconds.
            StartCoroutine(TweenAlphaCoroutine(background, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);

            yield return null;

            DestroyPreloader();
        }

        private void DestroyPreloader()
        {
            var go = gameObject;
            // Deactivating first hides the splash and stops its coroutines at once, since Destroy
            // only takes effect at the end of the frame.
            go.SetActive(false);
            Destroy(go);
        }

        private static System.Collections.IEnumerator TweenAlphaCoroutine<T>(T graphic, float from, float to,
            float duration)
            where T : Graphic
        {
            // Real time is used so the fade runs even when the time scale is zero; with a duration
            // of zero or less the loop never runs and the alpha is left unchanged.
            var timeStart = Time.realtimeSinceStartup;
            var timeCurrent = timeStart;
            while (timeCurrent < timeStart + duration)
            {
                timeCurrent = Time.realtimeSinceStartup;
                var color = graphic.color;
                // The time is checked before it is updated, so the last pass samples a time at or
                // past the end and sets the clamped final alpha before the loop exits.
                color.a = VTMath.Clamp01(VTMath.Lerp(timeStart, from, timeStart + duration, to, timeCurrent));
                graphic.color = color;

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
