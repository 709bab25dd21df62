/*
 * Shows one upcoming event as a paged tile: its name, racer count, route length and climb, a
 * start-time caption and a register or join button. SetEventData fills the labels and calls
 * SetTime, which picks the caption from how far away the start is and then recomputes the button.
 * Update re-runs SetTime once a minute while the start is less than three hours away. The
 * controller added in Awake supplies the user id and does the registration, and it passes in route
 * figures later through SetRouteInfo. GetServerTimeUtc must be assigned before SetEventData,
 * because SetTime calls it without a null check.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    public class EventDetailPageView : ActionTilePageDetailView
    {
        private const string RacersIconPath = "Images/Icons/icon-cyclist";
        private const string RouteLengthIconPath = "Images/Icons/icon-dist";
        private const string RouteUpClimbIconPath = "Images/Icons/icon-asc";
        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string CheckMarkIconPath = "Images/Icons/icon-checkmark";

        /// <summary>
        /// Server clock source, assigned by the owning tile each time it creates or reuses this
        /// page; it is used for every countdown instead of device time.
        /// </summary>
        public Func<DateTime> GetServerTimeUtc;

        [CanBeNull]
        public EventDetailPageViewController Controller { get; private set; }

        [NotNull]
        private UIImageLabel registeredLabel;

        [NotNull]
        private UIImageLabel racerCountLabel;

        [NotNull]
        private UIImageLabel routeLengthLabel;

        [NotNull]
        private UIImageLabel routeClimbLabel;

        /// <summary>
        /// Clock time of the last periodic refresh; Update compares it with Clock.Since to pace
        /// refreshes.
        /// </summary>
        private TimeSpan lastUpdate;
        /// <summary>
        /// Event start minus server now, taken at the last SetTime call; it goes negative once the
        /// event has started.
        /// </summary>
        private TimeSpan timeToStart;
        private readonly TimeSpan timeUpdateInterval = TimeSpan.FromMinutes(1);

        [CanBeNull]
        private EventData eventData;

        /// <summary>
        /// Holds the result of the last Register call, so a successful registration counts at once
        /// even when eventData does not report it.
        /// </summary>
        private bool userJustRegistered;

        /// <summary>
        /// Checks the local flag first; the event's own registration list is consulted only when
        /// the flag is false.
        /// </summary>
        private bool IsRegistered => userJustRegistered || eventData.IsUserRegistered(Controller.UserId);

        protected override void Awake()
        {
            base.Awake();
            // The controller lives on this same object and finds this view again with GetComponent
            // in its own Awake.
            Controller = AddComponent<EventDetailPageViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            racerCountLabel = AddStat(RacersIconPath, 14);
            routeLengthLabel = AddStat(RouteLengthIconPath, 12);
            routeClimbLabel = AddStat(RouteUpClimbIconPath, 13);
            // The check-mark label is moved onto the action button's spot in LayoutChildren and is
            // shown in place of the button.
            registeredLabel = CreateIconLabel(I18n.Dashboard.Get("upcomingEventRegisteredLabel"), CheckMarkIconPath, "registeredLabel", 12, Colors.Green);
            ActionButton.OnClick.AddListener(Register);
        }

        protected override void Update()
        {
            base.Update();

            if (eventData == null) { return; }
            // Refreshes only when the start is under three hours away (which includes events
            // already started), because further out the caption is a time of day or a date rather
            // than a countdown. Example: with 2:30 to go, the caption is rebuilt about every
            // minute.
            if (timeToStart < TimeSpan.FromHours(3) && Clock.Since(lastUpdate) > timeUpdateInterval)
            {
                SetTime();
                lastUpdate = Clock.Now;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Aligning the bottom-right corners makes the label occupy the button's place when the
            // two swap.
            registeredLabel.Bottom = ActionButton.Bottom;
            registeredLabel.Right = ActionButton.Right;
        }

        public void SetEventData([NotNull] EventData data)
        {
            // Reactivates the page, which matters when a recycled page is filled again.
            Active = true;
            eventData = data;
            MainTitleLabel.Text = data.Name;

            // When RacerIds is null, the racer label keeps whatever text it already had.
            if (data.RacerIds != null)
            {
                racerCountLabel.Text = data.RacerIds.Count.ToString();
                racerCountLabel.TrimSize();
            }

            SetTime();
            // The label sizes may have changed, so the next layout pass repositions the children.
            NeedsLayoutChildren = true;
        }

        private void SetTime()
        {
            var now = GetServerTimeUtc();
            var useDate = false;
            var localTime = eventData.StartTimeUtc.ToLocalTime();
            // Example: start 14:00, server now 13:20, giving 40 minutes and the "starts in
            // minutes" caption.
            timeToStart = eventData.StartTimeUtc.Subtract(now);
            if (timeToStart.TotalMinutes < 0)
            {
                // Negates and rounds the elapsed minutes, so -7.4 shows as 7.
                SmallTitleLabel.Text = I18n.Dashboard.Get("upcomingEventStartedAgo", Mathf.Round((float)timeToStart.TotalMinutes * -1).ToString(CultureInfo.InvariantCulture));
            }
            else if (timeToStart.TotalHours < 1)
            {
                // Below one hour the Minutes component equals the whole minutes, so 0:40:50 shows
                // 40.
                SmallTitleLabel.Text = I18n.Dashboard.Get("upcomingEventStartsInMinutes", timeToStart.Minutes.ToString(CultureInfo.InvariantCulture));
            }
            else if (timeToStart.TotalHours < 3)
            {
                // Uses the singular key below two hours: 1:25 gives the hour key with 1 and 25,
                // and 2:10 gives the plural key with 2 and 10.
                var key = timeToStart.TotalHours < 2 ? "upcomingEventStartsInHour" : "upcomingEventStartsInHours";
                SmallTitleLabel.Text = I18n.Dashboard.Get(key, timeToStart.Hours.ToString(CultureInfo.InvariantCulture), timeToStart.Minutes.ToString(CultureInfo.InvariantCulture));
            }

            else if (localTime.Date == now.ToLocalTime().Date)
            {
                // Three hours or more away but on the same local calendar day as now: shows the
                // today text plus the short local time.
                SmallTitleLabel.Text = I18n.Dashboard.Get("upcomingEventToday") + " " + localTime.ToShortTimeString();
            }
            else
            {
                useDate = true;
                string text;
                // Other days show the full general date and time; if current-culture formatting
                // throws, the invariant culture is used instead.
                try
                {
                    text = localTime.ToString("g", CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    text = localTime.ToString("g", CultureInfo.InvariantCulture);
                }

                SmallTitleLabel.Text = text;
            }

            // The clock icon appears only alongside a date caption; the countdown and today
            // captions hide it.
            ToggleClockIcon(useDate);

            // Recomputed on every time refresh, because crossing the warm-up period changes what
            // the button shows.
            UpdateRegistrationButton();
        }

        private void UpdateRegistrationButton()
        {
            // Remembers whether the button was visible so that navigation is rebuilt only on a
            // change.
            var previousRows = ActionButton.Active;

            // Before the warm-up period, a registered user sees the check-mark label instead of
            // the button. Inside the warm-up period the button always shows, labelled join now.
            if (timeToStart > UpcomingEventViewController.WarmUpPeriod && IsRegistered)
            {
                ActionButton.Active = false;
                registeredLabel.Active = true;
            }
            else
            {
                ActionButton.Active = true;
                registeredLabel.Active = false;
                ActionButton.Text = timeToStart > UpcomingEventViewController.WarmUpPeriod ? I18n.Dashboard.Get("upcomingEventRegisterButton") : I18n.Dashboard.Get("upcomingEventJoinNow");
                ActionButton.SetPreferredWidth();
            }

            if (previousRows != ActionButton.Active)
            {
                // Showing or hiding the button changes the focusable elements, so the owner is
                // asked to rebuild navigation.
                NeedsNavigationUpdate?.Invoke();
            }
        }

        private void ToggleClockIcon(bool active)
        {
            if (active)
            {
                SmallTitleLabel.Sprite = Resources.Load<Sprite>(ClockIconPath);
                SmallTitleLabel.Image.Height = 15f;
                // Width keeps the sprite's aspect ratio at height 15, so a 30x30 sprite gives
                // 15 * 30 / 30 = 15.
                SmallTitleLabel.Image.Width = 15f * SmallTitleLabel.Image.NativeSize.x / SmallTitleLabel.Image.NativeSize.y;
            }
            else
            {
                // A zero-sized image collapses the label back to text only before it is trimmed.
                SmallTitleLabel.Sprite = null;
                SmallTitleLabel.Image.Height = 0f;
                SmallTitleLabel.Image.Width = 0f;
            }
            SmallTitleLabel.TrimSize();
        }

        /// <summary>
        /// Click handler; the button is disabled for the duration of the request so it cannot be
        /// pressed again, and the finally block re-enables it on every outcome.
        /// </summary>
        private async void Register()
        {
            ActionButton.Interactable = false;
            try
            {
                // Overwrites the flag with the result, so a failed attempt clears an earlier
                // success.
                userJustRegistered = await Controller.RegisterEvent(eventData);

                if (userJustRegistered)
                {
                    UpdateRegistrationButton();
                }
            }

            finally
            {
                ActionButton.Interactable = true;
            }
        }

        /// <summary>
        /// Receives strings that the controller has already formatted for the user's unit system.
        /// </summary>
        public void SetRouteInfo(string routeLength, string routeClimb)
        {
            routeLengthLabel.Text = routeLength;
            routeClimbLabel.Text = routeClimb;
            routeLengthLabel.TrimSize();
            routeClimbLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
    }
}
