/*
 * Base card for one event on the events dashboard. Initialize builds the race name, start time,
 * rider count, start-list and watch buttons, and the lock, trainer and group-ride icons. Set fills
 * them from one event's values, and LayoutChildren positions them. Set switches the icons' Active
 * flags, and LayoutChildren reads those flags to decide which icons to place and how wide the name
 * may grow. Subclasses position StartListButton before calling base LayoutChildren, because the
 * watch button is placed relative to it.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventDetailViewBase : UIView
    {
        /// <summary>
        /// Horizontal margin applied on both sides: the name's width limit and the start-time width
        /// both subtract twice this value, and the left-aligned elements start at it.
        /// </summary>
        protected const int SideInset = 23;

        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const string LockIconPath = "Images/Icons/icon-lock";
        private const string TrainerIconPath = "Images/Icons/icon-trainer";
        private const string GroupRideIcon = "Images/Icons/icon-groupride";

        protected UIImageLabel raceRidersLabel;
        protected UIImage groupRideIcon;
        protected UILabel raceNameLabel;
        protected UIImageLabel startTimeLabel;

        private UIImage passwordIcon;
        private UIImage trainerIcon;

        /// <summary>
        /// Receives the selected event's id and type, each null when the dashboard has no selected
        /// event.
        /// </summary>
        public Action<int?, EventType?> ShowStartList { get; set; }

        public EventsDashboardViewController DashboardController { get; set; }
        public UIButton StartListButton { get; private set; }
        public UIButton WatchButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            MaskChildren = true;
            SetCornerRadius(16f);

            BackgroundColor = Colors.Black80;

            raceNameLabel = LabelFactory.Create(transform, 25);
            raceNameLabel.name = "raceNameLabel";
            raceNameLabel.EnableAutoSizing = true;
            raceNameLabel.FontSizeMin = 14f;
            raceNameLabel.FontSizeMax = 25f;

            raceNameLabel.Color = Colors.White;
            raceNameLabel.Alignment = TextAnchor.MiddleLeft;
            raceNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            // race time
            startTimeLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClockIconPath), null, 19);
            startTimeLabel.name = "startTimeLabel";
            startTimeLabel.Label.Color = Colors.White;
            startTimeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            startTimeLabel.Image.Size = new Vector2(20, 20);
            startTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;

            // riders
            raceRidersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(RiderIconPath), null, 19);
            raceRidersLabel.name = "raceRidersLabel";
            raceRidersLabel.Label.Color = Colors.White;
            raceRidersLabel.Label.Alignment = TextAnchor.MiddleLeft;
            raceRidersLabel.Image.Size = new Vector2(20, 20);
            raceRidersLabel.HorizontalAlignment = HorizontalAlignment.Left;

            // buttons
            StartListButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("startListButton"), null,
                ButtonSize.Plain, ButtonStyle.Plain);
            StartListButton.name = "StartListButton";
            // Nothing is reported when no dashboard controller is assigned; with one, the nullable
            // id and type are passed as they are, so a missing selection yields two nulls.
            StartListButton.OnClick.AddListener(() =>
            {
                if (DashboardController != null)
                {
                    ShowStartList?.Invoke(DashboardController.SelectedEvent?.Id, DashboardController.SelectedEvent?.Type);
                }
            });

            WatchButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("watchButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            WatchButton.name = "WatchButton";

            // password
            passwordIcon = UIRect.Create<UIImage>(transform, "passwordIcon");
            passwordIcon.Sprite = Resources.Load<Sprite>(LockIconPath);
            passwordIcon.Size = new Vector2(22, 22);

            // Smart trainer
            trainerIcon = UIRect.Create<UIImage>(transform, "trainerIcon");
            trainerIcon.Sprite = Resources.Load<Sprite>(TrainerIconPath);
            trainerIcon.Size = new Vector2(34, 34);

            //Group Ride
            groupRideIcon = UIRect.Create<UIImage>(transform, "groupRideIcon");
            groupRideIcon.Sprite = Resources.Load<Sprite>(GroupRideIcon);
            groupRideIcon.Size = new Vector2(26, 26);
        }

        protected override void Start()
        {
            base.Start();

            // DashboardController is dereferenced here whenever this is not the macOS editor, so
            // it must be assigned before Start runs.
            if (Application.platform == RuntimePlatform.OSXEditor || DashboardController.BuildConfig.IsLorvavoApp)
            {
                WatchButton.Hidden = true;
            }
        }

        public virtual void Set(string raceName, EventType eventType, string authorName, DateTime startTimeUtc, int riders, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            raceNameLabel.Text = raceName;
            // The UTC start is converted to local time and formatted with the current culture's
            // default date-time format.
            startTimeLabel.Label.Text = startTimeUtc.ToLocalTime().ToString();
            startTimeLabel.Size = new Vector2(Width - 2 * SideInset, 23f);
            // The text gets the row width minus the clock icon and the spacing; e.g. Width 400
            // gives a 354-wide row and 334 minus Space for the text.
            startTimeLabel.Label.Size = new Vector2(startTimeLabel.Width - startTimeLabel.Image.Width - startTimeLabel.Space, startTimeLabel.Height);
            raceRidersLabel.Label.Text = riders.ToString();
            passwordIcon.Active = passwordRequired;
            trainerIcon.Active = smartTrainersOnly;

            // The start list can only be opened when at least one rider is registered.
            StartListButton.Interactable = riders > 0;

            WatchButton.Interactable = inProgress;

            // Group rides show their icon and relabel the start-list button, so the button's label
            // is re-trimmed and relaid afterwards to fit the new text.
            if (eventType == EventType.GroupRide)
            {
                groupRideIcon.Active = true;
                StartListButton.Text = I18n.Dashboard.Get("participantsButton");
            }
            else
            {
                groupRideIcon.Active = false;
                StartListButton.Text = I18n.Dashboard.Get("startListButton");
            }

            StartListButton.Label.TrimSize();
            StartListButton.NeedsLayoutChildren = true;

            // The Active flags set above drive LayoutChildren's width and placement decisions, so
            // layout has to rerun after every Set.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceNameLabel.Height = 30;
            // The name is first shrunk to its text width and only then capped, so a short name
            // leaves room for the group-ride icon right after it.
            raceNameLabel.TrimWidth();

            // Example: Width 400 gives 354; with the 26-wide group-ride icon and its 15 gap this
            // drops to 313. A very narrow view clamps to zero rather than a negative width.
            float maxNameWidth = Width - 2 * SideInset;
            if (groupRideIcon.Active)
            {
                maxNameWidth -= (groupRideIcon.Width + 15f);
            }
            if(maxNameWidth < 0f)
            {
                maxNameWidth = 0f;
            }

            if (raceNameLabel.Width > maxNameWidth)
                raceNameLabel.Width = maxNameWidth;

            raceNameLabel.Position = new Vector2(SideInset, 40f);
            startTimeLabel.Position = new Vector2(SideInset, raceNameLabel.Bottom + 4);

            raceRidersLabel.TrimSize();

            WatchButton.Layout(1, 1, 1, 1, 0, 0, 0, 20);
            // Depends on the start-list button's position, which the subclasses set before they
            // call this method.
            WatchButton.Right = StartListButton.Left - 20;

            float imagesXoffset = SideInset;
            // Without a lock icon the trainer icon takes the lock's slot at SideInset; with one,
            // the offset becomes the distance from the lock's left edge to the view's right edge
            // plus 10, placing the trainer icon beyond the lock.
            if (passwordIcon.Active)
            {
                passwordIcon.Layout(1, 0, 1, .5f, 0, 30f, imagesXoffset, 0);
                imagesXoffset = Width - passwordIcon.Left + 10f;
            }

            if (trainerIcon.Active)
            {
                trainerIcon.Layout(1, 0, 1, .5f, 0, 30f, imagesXoffset, 0);
            }

            if (groupRideIcon.Active)
            {
                // The 15 gap matches what was subtracted from the name's width limit, so the icon
                // stays inside the card.
                groupRideIcon.Top = 41;
                groupRideIcon.Left = raceNameLabel.Right + 15;
            }
        }
    }
}
