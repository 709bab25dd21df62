/*
 * Drives the event dashboard's main action button from a per-frame countdown to the selected
 * event's start. Update compares the event's start time with the controller's server time and
 * picks one of three layouts: register, entering with a radial countdown, or in progress with
 * elapsed time. Each Show method fills its labels and sets ButtonState. A change of ButtonState
 * raises ButtonStateChanged and requests a relayout, and LayoutChildren and SetPreferredWidth then
 * size only the layout matching that state. Update relies on the child elements that Initialize
 * creates.
 */
using System;
using System.Linq;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventDashboardActionButton : UIButton
    {
        private const string CountdownIcon = "Images/Icons/icon-sanduhr";
        private const string CountdownBackground = "Images/Backgrounds/race_countdown_background";
        private const string ClockIcon = "Images/Icons/icon-clock";

        private UIRect registerLayout;
        private UIRect startLayout;
        private UIRect inProgressLayout;

        private UILabel registerLabel;
        private UIImageLabel countdownLabel;

        private UILabel startLabel;
        private UILabel startCountdownLabel;
        private UIImage startCountdownBackground;

        private UIImageLabel raceTimeLabel;

        private UILabel inProgressStartLabel;

        /// <summary>
        /// Invoked only when ButtonState takes a different value, not on every frame's Show call.
        /// </summary>
        public Action ButtonStateChanged;

        private enum ActionButtonState
        {
            None,
            Register,
            Registered,
            Unregister,
            InProgress,
            Start
        }

        public EventsDashboardViewController DashboardController { get; set; }

        private ActionButtonState buttonState = ActionButtonState.None;

        private ActionButtonState ButtonState
        {
            get => buttonState;
            set
            {
                // Update calls a Show method every frame, so this guard keeps the event and the
                // relayout to real state transitions.
                if (buttonState == value) return;

                buttonState = value;
                ButtonStateChanged?.Invoke();
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(Height);

            registerLayout = UIRect.Create<UIRect>(transform, "registerLayout");
            registerLabel = LabelFactory.Create(registerLayout.transform, 25, Fonts.WorkSansBlack);
            registerLabel.name = "registerLabel";
            registerLabel.Size = new Vector2(225, 33);
            countdownLabel = ImageLabelFactory.Create(registerLayout.transform, Resources.Load<Sprite>(CountdownIcon), null, 16, Fonts.DriveMonoExtraBold);
            countdownLabel.name = "countdownLabel";
            countdownLabel.Size = new Vector2(225, 20);
            countdownLabel.Space = 2;
            // Icons are shown at half their native sprite size.
            countdownLabel.Image.Size = countdownLabel.Image.NativeSize / 2;

            startLayout = UIRect.Create<UIRect>(transform, "startLayout");
            startLabel = LabelFactory.Create(startLayout.transform, 36, Fonts.WorkSansBlack);
            startLabel.name = "startLabel";
            startLabel.Text = I18n.Dashboard.Get("enterButton");
            startLabel.Alignment = TextAnchor.MiddleLeft;
            startLabel.Size = new Vector2(123, 45);
            // Auto sizing is turned on only when the translated text is wider than the fixed
            // 123-unit label.
            startLabel.EnableAutoSizing = startLabel.GetTrimmedSize().x > startLabel.Size.x;
            startCountdownBackground = UIRect.Create<UIImage>(startLayout.transform, "startCountdownBackground");
            startCountdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            startCountdownBackground.Size = startCountdownBackground.NativeSize / 2;
            // A radial fill from the top, running counter-clockwise, lets the FillAmount set in
            // ShowEntering shrink the ring as the start nears.
            startCountdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            startCountdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            startCountdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            startCountdownBackground.ImageComponent.fillClockwise = false;
            startCountdownLabel = LabelFactory.Create(startCountdownBackground.transform, 36, Fonts.DriveMonoExtraBold);
            startCountdownLabel.name = "startCountdownLabel";

            inProgressLayout = UIRect.Create<UIRect>(transform, "inProgressLayout");
            inProgressStartLabel = LabelFactory.Create(inProgressLayout.transform, 36, Fonts.WorkSansBlack);
            inProgressStartLabel.name = "inProgressStartLabel";
            inProgressStartLabel.Text = I18n.Dashboard.Get("enterButton");
            inProgressStartLabel.Size = new Vector2(225, 33);
            raceTimeLabel = ImageLabelFactory.Create(inProgressLayout.transform, Resources.Load<Sprite>(ClockIcon), null, 16, Fonts.DriveMonoExtraBold);
            raceTimeLabel.name = "raceTimeLabel";
            raceTimeLabel.Image.Size = raceTimeLabel.Image.NativeSize / 2;
            raceTimeLabel.Space = 2;
            raceTimeLabel.Size = new Vector2(225, 20);
        }

        protected override void Update()
        {
            base.Update();
            // With no selected event, the button keeps whatever state it last had.
            if (DashboardController.SelectedEvent == null) return;

            double delta;
            try
            {
                // A positive delta is the number of seconds until the start, and a negative one is
                // the seconds since the start. If the race time is not synchronized, the frame is
                // skipped and the state is kept.
                delta = DashboardController.SelectedEvent.StartTimeUtc.Subtract(DashboardController.ServerTimeUtc).TotalSeconds;
            }
            catch (RaceTimeNotSynchronizedException)
            {
                return;
            }

            if (delta < 0)
            {
                ShowInProgress(delta);
            }
            else
            {
                // Adds one second so the countdown counts down to 1 rather than 0. For example,
                // 59.3 s left becomes 60.3 and shows as 60. This also shifts the 60-second
                // threshold below: Planned events switch to entering once 59 s or less truly
                // remain.
                delta++;
                if (DashboardController.SelectedEvent.IsUserRegistered(DashboardController.LoggedUserId))
                {
                    // Planned events more than a minute away show a registration state. Registered
                    // users see Unregister when in-app registration is possible and a plain
                    // Registered label otherwise. Closer to the start, or once the status is no
                    // longer Planned, the button offers entering.
                    if (DashboardController.SelectedEvent.Status == EventStatus.Planned && delta > 60)
                    {
                        if (DashboardController.SelectedEvent.IsInAppRegistrationPossible())
                        {
                            ShowUnregister(delta);
                        }
                        else
                        {
                            ShowRegistered(delta);
                        }
                    }
                    else
                    {
                        ShowEntering(delta);
                    }
                }
                else
                {
                    // Users who are not registered get Register under the same Planned and
                    // more-than-a-minute condition.
                    if (DashboardController.SelectedEvent.Status == EventStatus.Planned && delta > 60)
                    {
                        ShowRegister(delta);
                    }
                    else
                    {
                        ShowEntering(delta);
                    }
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Only the layout for the current state is positioned, and None lays out nothing.
            switch (ButtonState)
            {
                case ActionButtonState.Register:
                case ActionButtonState.Registered:
                case ActionButtonState.Unregister:
                    registerLayout.Size = Size;
                    registerLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
                    registerLabel.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 20);
                    countdownLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 20, 0, 0);
                    countdownLabel.Label.Top = 1;
                    break;
                case ActionButtonState.InProgress:
                    inProgressLayout.Size = Size;
                    inProgressLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
                    inProgressStartLabel.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 20);
                    raceTimeLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 20, 0, 0);
                    raceTimeLabel.Label.Top = 2;
                    break;
                case ActionButtonState.Start:
                    startLayout.Size = Size;
                    startCountdownBackground.Layout(0f, 0.5f, 0f, 0.5f, 7, 0, 0, 0);
                    startCountdownLabel.Size = startCountdownBackground.Size;
                    startCountdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                    startLabel.Layout(0f, 0.5f, 0f, 0.5f, 97, 0, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Width follows the translated text. The register and in-progress layouts use 225 units or
        /// the text width plus 28, whichever is larger; a 240-wide label gives 268. The start
        /// layout adds the countdown circle's width to a label width of at least 123, plus 28.
        /// </summary>
        public override void SetPreferredWidth()
        {
            float startLabelWidth;
            switch (ButtonState)
            {
                case ActionButtonState.Register:
                case ActionButtonState.Registered:
                case ActionButtonState.Unregister:
                    startLabelWidth = registerLabel.GetTrimmedSize().x;
                    Width = Mathf.Max(225, startLabelWidth + 28);
                    registerLabel.Size = new Vector2(startLabelWidth, 33);
                    break;
                case ActionButtonState.InProgress:
                    startLabelWidth = inProgressStartLabel.GetTrimmedSize().x;
                    Width = Mathf.Max(225, startLabelWidth + 28);
                    inProgressStartLabel.Size = new Vector2(startLabelWidth, 33);
                    break;
                case ActionButtonState.Start:
                    startLabelWidth = startLabel.GetTrimmedSize().x;
                    Width = startCountdownBackground.Width + Mathf.Max(123, startLabelWidth) + 28;
                    startLabel.Size = new Vector2(startLabelWidth, 45);
                    break;
            }

            NeedsLayoutChildren = true;
        }

        private void ShowInProgress(double startGapSeconds)
        {
            inProgressLayout.Active = true;
            registerLayout.Active = false;
            startLayout.Active = false;

            BackgroundColor = Colors.Green;

            // Delta is negative here, so its absolute value is the time elapsed since the start.
            raceTimeLabel.Label.Text = TimeFormatter.Format(Math.Abs(startGapSeconds), TimeFormat.Style1);
            raceTimeLabel.Label.TrimSize();
            raceTimeLabel.NeedsLayoutChildren = true;

            ButtonState = ActionButtonState.InProgress;
        }

        private void ShowEntering(double startGapSeconds)
        {
            registerLayout.Active = false;
            inProgressLayout.Active = false;
            startLayout.Active = true;

            BackgroundColor = Colors.Green;

            // The ring is scaled to 90 seconds, so 45 s left gives a fill of 0.5.
            startCountdownBackground.FillAmount = (float)startGapSeconds / 90;
            // Under 90 s, whole seconds appear in large type. Otherwise whole minutes appear with
            // an apostrophe in smaller type, so 150 s shows 2'. The minutes branch is reached only
            // for events that are no longer Planned, because Planned events that far out show the
            // registration states.
            if (startGapSeconds < 90)
            {
                startCountdownLabel.FontSize = 36;
                startCountdownLabel.Text = startGapSeconds.ToString("0");
            }
            else
            {
                startCountdownLabel.FontSize = 25;
                startCountdownLabel.Text = $"{(int)(startGapSeconds / 60)}'";
            }

            ButtonState = ActionButtonState.Start;
        }

        private void ShowUnregister(double startGapSeconds)
        {
            BackgroundColor = Colors.Orange;
            registerLabel.Text = I18n.Dashboard.Get("unregisterButton");

            ShowRegisterCommon(startGapSeconds);
            ButtonState = ActionButtonState.Unregister;
        }

        private void ShowRegister(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registerButton");

            ShowRegisterCommon(startGapSeconds);
            ButtonState = ActionButtonState.Register;
        }

        private void ShowRegistered(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registeredButton");

            ShowRegisterCommon(startGapSeconds);
            ButtonState = ActionButtonState.Registered;
        }

        /// <summary>
        /// Shared by the three registration states, whose callers set the text and color first. It
        /// shows only the register layout and formats the remaining time into the countdown label.
        /// </summary>
        private void ShowRegisterCommon(double startGapSeconds)
        {
            registerLayout.Active = true;
            inProgressLayout.Active = false;
            startLayout.Active = false;

            countdownLabel.Label.Text = TimeFormatter.Format(startGapSeconds, TimeFormat.Style14);
            countdownLabel.Label.TrimSize();
            countdownLabel.NeedsLayoutChildren = true;
        }
    }
}
