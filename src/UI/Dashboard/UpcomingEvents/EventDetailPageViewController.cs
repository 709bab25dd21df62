/*
 * Feeds one event detail page and performs event registration for it. SetEventData hands the event
 * to the view, fills route figures from RouteManager when they are cached, and fetches a
 * background image URL while the view shows a waiting state. RegisterEvent runs
 * CheckAndPerformRegisterAction, which uses the server time and the event status to choose between
 * registering ahead and registering to enter now, and turns exceptions into RegistrationResult
 * values. RegisterToEvent does the registration itself, either in the app or through an external
 * URL. Route details that arrive later come in through the RouteDetailRefreshedMessage handler.
 * All timing uses the view's GetServerTimeUtc.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    public class EventDetailPageViewController : ViewController, IHandle<RouteDetailRefreshedMessage>
    {
        [CanBeNull]
        public EventData EventData { get; private set; }
        public int UserId =>
            this.userManager.GetUser().Id;

        private RouteManager routeManager;
        private EventDetailPageView view;
        private IUserManager userManager;
        private MiscApiManager miscApiManager;
        private EventManager eventManager;
        private DashboardScreenController dashboardScreenController;

        /// <summary>
        /// Looked up lazily in the parent hierarchy and cached once a lookup finds it.
        /// </summary>
        private DashboardScreenController DashboardScreenController
        {
            get
            {
                if (dashboardScreenController == null)
                {
                    dashboardScreenController = GetComponentInParent<DashboardScreenController>();
                }
                return dashboardScreenController;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            miscApiManager = IoC.Get<MiscApiManager>();
            eventManager = IoC.Get<EventManager>();
            // The view added this component in its own Awake, so it sits on the same object.
            view = GetComponent<EventDetailPageView>();
        }

        public void SetEventData(EventData data)
        {
            // Turns on the waiting state, which the image continuation turns off again on both
            // success and failure.
            view.WaitingStateChanged?.Invoke(true);

            EventData = data;
            view.SetEventData(data);

            // When no route detail is cached yet, the labels stay blank until the refresh message
            // handler fills them.
            var routeDetail = routeManager.GetRouteDetail(EventData.RouteId);
            if (routeDetail != null)
            {
                SetRouteInfo(routeDetail);
            }

            // The continuation runs on the calling synchronization context. It skips the image if
            // the task faulted or the page was destroyed in the meantime, but it clears the
            // waiting state in either case.
            GetEventImageUrl(EventData).ContinueWith(task =>
            {
                if (task.Exception == null && !view.IsDestroyed())
                {
                    view.SetBackgroundImageUrl(task.Result);
                }

                view.WaitingStateChanged?.Invoke(false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SetRouteInfo(RouteDetailData routeDetail)
        {
            if (view.IsDestroyed()) { return; }

            var unitSystem = userManager.GetUser().UnitSystem;
            view.SetRouteInfo(Utils.Units.FormatDistance(routeDetail.RouteInfo.Length, unitSystem), Utils.Units.FormatClimb(routeDetail.RouteInfo.Upclimb, unitSystem));
        }

        private async Task<string> GetEventImageUrl(EventData data)
        {
            // Returns the synchronous URL unless isCached is set, in which case the URL from the
            // async lookup replaces it.
            var url = this.miscApiManager.GetEventImageUrl(data.Id, data.Type, out var isCached);
            if (isCached)
            {
                url = await this.miscApiManager.GetEventImageUrlAsync(data.Id, data.Type, CancellationToken.None);
            }

            return url;
        }

        public async Task<bool> RegisterEvent(EventData data)
        {
            // A null event returns false without showing any message.
            if (data == null) { return false; }

            // Passes an empty password rather than null, so the password check in RegisterToEvent
            // does not throw on this path.
            var result = await this.CheckAndPerformRegisterAction(data, "");

            switch (result)
            {
                case RegistrationResult.Successful:
                    return true;
                // Registering to enter now also runs the dashboard's training-screen check before
                // reporting success.
                case RegistrationResult.MayEnterEvent:
                    await this.DashboardScreenController.CheckAndShowTrainingScreen(data);
                    return true;
                default:
                    return false;
            }
        }

        private async Task<RegistrationResult> CheckAndPerformRegisterAction(EventData selectedEvent, string password)
        {
            // The whole attempt is cancelled after 60 seconds; cancellation ends as Failed without
            // a message.
            using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60)))
            {
                var cancellationToken = cancellationTokenSource.Token;
                try
                {
                    var now = this.view.GetServerTimeUtc();
                    // Example: start 12:00:00 and now 11:58:00 gives 120 s, so the event is
                    // registered ahead; at 60 s it falls to the enter-now path.
                    var secondsToStart = (selectedEvent.StartTimeUtc - now).TotalSeconds;

                    // The ahead-of-time branch applies only when the event is not in Entering
                    // status and at least 90 s remain.
                    if (selectedEvent.Status != EventStatus.Entering && secondsToStart >= 90)
                    {
                        if (!selectedEvent.IsUserRegistered(this.userManager.GetUser().Id))
                        {
                            await this.RegisterToEvent(selectedEvent, cancellationToken, password);
                        }

                        // Reports success even when the user was already registered and nothing
                        // was sent.
                        return RegistrationResult.Successful;
                    }

                    //Can enter event
                    if (!selectedEvent.IsUserRegistered(this.userManager.GetUser().Id))
                    {
                        await this.RegisterToEvent(selectedEvent, cancellationToken, password);
                    }

                    return RegistrationResult.MayEnterEvent;
                }

                catch (PasswordRequiredException)
                {
                    return RegistrationResult.PasswordRequired;
                }

                catch (EnterTrainingOrWatchException e)
                {
                    // The localized reason, either a late start or no external browser, is shown
                    // before returning Failed.
                    FlashMessageFactory.CreateError(e.LocalizedDescription).Show();
                    return RegistrationResult.Failed;
                }

                catch (OperationCanceledException)
                {
                    return RegistrationResult.Failed;
                }

                catch (ApiErrorException apiException)
                {
                    FlashMessageFactory.CreateError(apiException.Message).Show();
                    return RegistrationResult.Failed;
                }

                catch (Exception ex)
                {
                    // Any other error is logged and ends as Failed without a user-facing message.
                    this.log.Warn(ex, "Online race action button error: " + ex.Message);
                    return RegistrationResult.Failed;
                }

                finally
                {
                    // Clears the waiting state on every exit path, including exceptions thrown
                    // after RegisterToEvent turned it on.
                    view.WaitingStateChanged?.Invoke(false);
                }
            }
        }

        private async Task RegisterToEvent(EventData selectedEvent, CancellationToken cancellationToken, string password = null)
        {
            // Late-start check: with 300 allowed seconds, a start at 12:00 and now at 12:06, 360 >
            // 300, so it throws.
            if ((this.view.GetServerTimeUtc() - selectedEvent.StartTimeUtc).TotalSeconds > selectedEvent.AllowedLateStartSeconds)
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailedLateStart,
                    $"Late start not allowed {selectedEvent.AllowedLateStartSeconds} after race start",
                    I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage")
                );
            }

            if (selectedEvent.PasswordRequired && password == null)
            {
                throw new PasswordRequiredException();
            }

            // In-app registration shows the waiting state during the call; otherwise the external
            // registration page is opened.
            if (selectedEvent.IsInAppRegistrationPossible())
            {
                view.WaitingStateChanged?.Invoke(true);
                await this.eventManager.Register(selectedEvent, password, cancellationToken);
                // A registration that finishes after the 60 s timeout is still reported as
                // cancelled.
                cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                if (!AppConfig.CanUseExternalBrowser)
                {
                    throw new EnterTrainingOrWatchException(
                        FailReason.TvOsNoWeb,
                        "Race " + selectedEvent.Name + " needs external registration, web not supported on tvOS",
                        I18n.Dashboard.Get("tvOsOnlineRaceExternalRegistrationMessage", selectedEvent.Name)
                    );
                }

                // Returns normally after opening the URL, so the caller reports success without
                // in-app confirmation.
                UIUtils.OpenUrl(selectedEvent.ExternalRegistrationUrl);
            }

            view.WaitingStateChanged?.Invoke(false);
        }

        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            // Ignores messages that carry no detail or belong to another route; with no event set
            // yet, any route's detail is accepted.
            if ((EventData != null && message.RouteId != EventData.RouteId) || message.RouteDetail == null) { return; }
            this.SetRouteInfo(message.RouteDetail);
        }

        /// <summary>
        /// Signals internally that a password is needed and is mapped to PasswordRequired.
        /// </summary>
        private class PasswordRequiredException : Exception { }

        private enum RegistrationResult
        {
            MayEnterEvent,
            Successful,
            PasswordRequired,
            Failed
        }
    }
}
