/*
 * Renders one event row in a list: Initialize builds every child widget once, Set fills them from
 * one event's data and flags a relayout, and LayoutChildren positions them. Set reads the widgets
 * that Initialize creates, so Initialize must run first. Set only switches the optional icons and
 * the group-ride label on or off, and LayoutChildren then packs the visible ones from right to
 * left next to the riders count.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System;
using System.Globalization;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventListItemView : UIListViewItem
    {
        /// <summary>
        /// Sprite paths for Resources.Load, relative to a Resources folder; if an asset is missing,
        /// Resources.Load returns null and the image has no sprite.
        /// </summary>
        private const string ExclusiveIconPath = "Images/Icons/icon-premium";
        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const string LengthIconPath = "Images/Icons/icon-dist";
        private const string LockIconPath = "Images/Icons/icon-lock";
        private const string TrainerIconPath = "Images/Icons/icon-trainer";
        private const string MultiLapIconPath = "Images/Icons/icon-multilap";
        private const string GroupRideIconPath = "Images/Icons/icon-groupride";
        
        public int Id { get; private set; }
        /// <summary>
        /// Read only in Set, so a new value shows on the next Set call, not at once.
        /// </summary>
        public Color ProfileColor { get; set; } = Colors.Gray33;
        public const float ViewHeight = 64;
        
        private UIImage multiLapIcon;
        private UIImage exclusiveIcon;
        private UIImage registeredIndicator;
        private UIImage passwordIcon;
        private UIImage trainerIcon;
        private UILabel eventNameLabel;
        private UILabel eventAuthorLabel;
        private UIImageLabel eventStartLabel;
        private UIImageLabel ridersLabel;
        private UIImageLabel eventLengthLabel;
        private UIImageLabel groupRideLabel;
        private UICachedImageView profileImage;

        protected override void Initialize()
        {
            base.Initialize();

            // Tinted so that the ProfileColor applied in Set colours the route profile image.
            profileImage = Create<UICachedImageView>(transform);
            profileImage.BackgroundColor = Colors.Clear;
            profileImage.PreserveAspect = false;
            profileImage.Tinted = true;

            // A strip 8 wide and the full ViewHeight tall, laid out at the row's bottom-left
            // corner; Set hides it for events the user has not registered for.
            registeredIndicator = Create<UIImage>(transform, "registeredIndicator");
            registeredIndicator.Size = new Vector2(8, ViewHeight);
            registeredIndicator.Color = Colors.Green;

            eventNameLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            eventNameLabel.name = "eventNameLabel";
            eventNameLabel.Alignment = TextAnchor.MiddleLeft;
            eventNameLabel.Size = new Vector2(280, 17);
            eventNameLabel.Color = Colors.White;
            
            eventAuthorLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            eventAuthorLabel.name = "eventAuthorLabel";
            eventAuthorLabel.Alignment = TextAnchor.MiddleLeft;
            eventAuthorLabel.Size = new Vector2(110, 15);
            eventAuthorLabel.Color = Colors.White;

            eventStartLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClockIconPath), null, 14, Fonts.DriveMonoExtraBold);
            eventStartLabel.name = "eventStartLabel";
            // Shown at half the sprite's native size, so a 32x32 clock sprite is drawn at 16x16.
            eventStartLabel.Image.Size = eventStartLabel.Image.NativeSize / 2;
            eventStartLabel.HorizontalAlignment = HorizontalAlignment.Center;

            ridersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(RiderIconPath), null, 16, Fonts.DriveMonoExtraBold);
            ridersLabel.name = "ridersLabel";
            ridersLabel.Image.Size = new Vector2(16, 16);
            ridersLabel.HorizontalAlignment = HorizontalAlignment.Right;

            eventLengthLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(LengthIconPath), null, 14, Fonts.DriveMonoExtraBold);
            eventLengthLabel.name = "eventLengthLabel";
            eventLengthLabel.Image.Size = eventLengthLabel.Image.NativeSize / 2;
            eventLengthLabel.HorizontalAlignment = HorizontalAlignment.Right;

            passwordIcon = Create<UIImage>(transform);
            passwordIcon.name = "passwordIcon";
            passwordIcon.Sprite = Resources.Load<Sprite>(LockIconPath);
            passwordIcon.Size = new Vector2(16, 16);
            
            trainerIcon = Create<UIImage>(transform);
            trainerIcon.name = "trainerIcon";
            trainerIcon.Sprite = Resources.Load<Sprite>(TrainerIconPath);
            trainerIcon.Size = new Vector2(24, 24);

            exclusiveIcon = Create<UIImage>(transform);
            exclusiveIcon.name = "exclusiveIcon";
            exclusiveIcon.Sprite = Resources.Load<Sprite>(ExclusiveIconPath);
            exclusiveIcon.Size = new Vector2(16, 16);
            exclusiveIcon.Color = Colors.Yellow;

            multiLapIcon = Create<UIImage>(transform);
            multiLapIcon.name = "multiLapIcon";
            multiLapIcon.Sprite = Resources.Load<Sprite>(MultiLapIconPath);
            multiLapIcon.Size = new Vector2(16, 16);
            
            // The only widget with fixed text, so it is trimmed once here; it starts inactive and
            // Set turns it on only for GroupRide events.
            groupRideLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(GroupRideIconPath), "Group Ride", 14, FontTypeFace.Proportional);
            groupRideLabel.name = "groupRideLabel";
            groupRideLabel.Image.Size = new Vector2(20, 20);
            groupRideLabel.TrimSize();
            groupRideLabel.Active = false;
        }

        /// <summary>
        /// Overwrites every displayed value, so a row can be reused for another event. It ends by
        /// requesting a relayout because the icon visibility and the label widths it changes decide
        /// where LayoutChildren puts things.
        /// </summary>
        public void Set(int id, string raceName, string authorName, bool registered, string routeProfileUrl,
            bool isExclusive, Sydenor.Backend.Event.EventType eventType, bool passwordRequired, bool smartTrainersOnly, double routeLength, int ridersCount, bool multiLap,
            DateTime startTimeUtc, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            Id = id;

            // Applied on every call so a ProfileColor change reaches rows that are being reused.
            profileImage.Color = ProfileColor;
            
            eventNameLabel.Text = raceName;
            eventAuthorLabel.Text = authorName;
            
            registeredIndicator.Hidden = !registered;
            profileImage.Url = routeProfileUrl;
            eventLengthLabel.Text = Units.FormatDistance(
                routeLength,
                unitSystem);
            // Trimmed to the new text so the right-anchored layout uses the real width, for
            // example when a longer distance string replaces a shorter one.
            eventLengthLabel.TrimSize();

            ridersLabel.Text = ridersCount.ToString();
            ridersLabel.TrimSize();

            // ToLocalTime converts using the system time zone and treats a DateTime of Unspecified
            // kind as UTC. If formatting with the current culture throws, the same local time is
            // formatted with the invariant culture.
            try
            {
                eventStartLabel.Text = startTimeUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                eventStartLabel.Text = startTimeUtc.ToLocalTime().ToString(CultureInfo.InvariantCulture);
            }
            
            eventStartLabel.TrimSize();

            passwordIcon.Active = passwordRequired;
            trainerIcon.Active = smartTrainersOnly;
            exclusiveIcon.Active = isExclusive;
            multiLapIcon.Active = multiLap;
            groupRideLabel.Active = eventType == Sydenor.Backend.Event.EventType.GroupRide;
            // Children are re-laid out on the next layout pass, not here.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Full row width; 42.666668 is two thirds of ViewHeight (64 × 2 / 3).
            profileImage.Size = new Vector2(Width, 42.666668f);
            profileImage.Layout(0.5f, 1, 0.5f, 1);
            
            registeredIndicator.Layout(0, 0, 0, 0);
            exclusiveIcon.Layout(0, 0, 0, 0, left: 18, bottom: 14);

            // Narrowed from 280 to 210 when the group-ride label is shown, because that label is
            // placed on the same baseline to the right.
            eventNameLabel.Width = groupRideLabel.Active ? 210 : 280;
            // 39 = 18 + 21, which clears the 16-wide exclusive icon at left 18 and leaves a 5-unit
            // gap.
            eventNameLabel.Layout(0, 0, 0, 0, left: exclusiveIcon.Active ? 39 : 18, bottom: 14);
            
            eventAuthorLabel.Layout(0, 0, 0, 0, left: 18, bottom: 40);
            
            eventStartLabel.Layout(0.5f, 1, 0.5f, 1, top: 11);
            ridersLabel.Layout(1, 0, 1, 0, bottom: 11, right: 18);

            // Right-to-left cursor: each active icon is placed with its right edge at lastRight,
            // and the cursor then moves to 10 left of that icon. Example: with the riders label's
            // left edge at 300, the lock sits at 274–290, the trainer icon at 240–264, the
            // multi-lap icon at 214–230, and the group-ride label ends at 204. An inactive icon
            // takes no space.
            float lastRight = ridersLabel.Left - 10;

            if (passwordIcon.Active)
            {
                // Setting Center first aligns the icon vertically with the riders label; setting
                // Right then overrides only the horizontal position.
                passwordIcon.Center = ridersLabel.Center;
                passwordIcon.Right = lastRight;
                lastRight = passwordIcon.Left - 10;
            }
            
            if (trainerIcon.Active)
            {
                trainerIcon.Center = ridersLabel.Center;
                trainerIcon.Right = lastRight;
                lastRight = trainerIcon.Left - 10;
            }

            if (multiLapIcon.Active)
            {
                multiLapIcon.Center = ridersLabel.Center;
                multiLapIcon.Right = lastRight;
                lastRight = multiLapIcon.Left - 10;
            }

            if (groupRideLabel.Active)
            {
                groupRideLabel.TrimSize();
                // Unlike the icons, it is aligned to the name label's bottom and not to the riders
                // label's centre.
                groupRideLabel.Bottom = eventNameLabel.Bottom;
                groupRideLabel.Right = lastRight;
            }

            // Anchored on its own at the bottom right, independent of the icon cursor.
            eventLengthLabel.Layout(1, 0, 1, 0, bottom: 37, right: 18);
        }
    }
}
