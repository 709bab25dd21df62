/*
 * Draws one row of the riders list: rank, avatar, country flag, name, finish flag, team, watts per
 * kilo, speed and a distance or time gap, placed left to right by a horizontal layout group.
 * Initialize builds the child views once. SetRider is called whenever a recycled row shows a
 * rider; it fills every child from the passed values and marks the row for layout. LayoutChildren
 * then sizes the holder and the highlight frame, and places the flag one frame later. Throughout,
 * a value equal to double.MinValue means there is no data.
 */
using System.Collections;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderListViewItem : UIListViewItem
    {
        public const int ViewHeight = 45;

        private const float AvatarBorderWidth = 2;
        private const string FinishFlagSprite = "Images/Icons/icon-finish";
        private const string HighlightSprite = "Images/Backgrounds/frame";
        /// <summary>
        /// Rows alternate between these two colours by the parity of their rank; see SetRider.
        /// </summary>
        private static readonly Color LightBackground = Colors.Black25;
        private static readonly Color DarkBackground = Colors.Black50;
        protected UIRect layoutHolder;
        protected UILabel speedLabel;

        private UILabel orderLabel;
        private AvatarView avatar;
        private UILabel nameLabel;
        private UIRect countryHolder;
        private CountryFlagImage flagImage;
        private UILabel teamLabel;
        private UILabel distanceTimeGapLabel;
        private UIImage frame;
        private UIImage finishedImage;
        private UILabel wKgLabel;


        protected override void Initialize()
        {
            base.Initialize();
            // Every column is a child of layoutHolder, so the order of the children under it is
            // the order of the columns on screen.
            layoutHolder = UIRect.Create<UIRect>(transform, "layoutHolder");
            var layout = layoutHolder.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 3;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;

            // The highlight frame for the followed rider sits outside layoutHolder, so it covers
            // the whole row. It stays hidden until SetRider turns it on.
            frame = UIRect.Create<UIImage>(transform, "frame");
            frame.Sprite = Resources.Load<Sprite>(HighlightSprite);
            frame.Active = false;
            frame.ImageType = Image.Type.Sliced;


            // The fixed widths here must match the header view. Rank 45, avatar 34 and flag 39,
            // plus three spacings of 3, give the header's left margin of 127.
            orderLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            orderLabel.name = nameof(orderLabel);
            orderLabel.Color = Colors.White;
            orderLabel.Alignment = TextAnchor.MiddleCenter;
            var orderLabelLayoutElement = orderLabel.AddComponent<LayoutElement>();
            orderLabelLayoutElement.preferredWidth = 45;
            orderLabelLayoutElement.minWidth = 45;
            orderLabelLayoutElement.preferredHeight = 45;


            avatar = UIRect.Create<AvatarView>(layoutHolder.transform, "avatar");
            avatar.BorderWidth = AvatarBorderWidth;
            avatar.Size = new Vector2(34, 34);
            var avatarLayoutElement = avatar.AddComponent<LayoutElement>();
            avatarLayoutElement.preferredWidth = avatar.Width;
            avatarLayoutElement.minWidth = avatar.Width;
            avatarLayoutElement.preferredHeight = avatar.Height;

            countryHolder = UIRect.Create<UIRect>(layoutHolder.transform, "countryHolder");
            var countryHolderLayoutElement = countryHolder.AddComponent<LayoutElement>();
            countryHolderLayoutElement.preferredWidth = 39;
            countryHolderLayoutElement.minWidth = 39;
            countryHolderLayoutElement.preferredHeight = 45;

            flagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform);
            flagImage.Size = new Vector2(33, 22);


            nameLabel = LabelFactory.Create(layoutHolder.transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMin = 12;
            nameLabel.FontSizeMax = 16;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.preferredWidth = 109;
            nameLabelLayoutElement.minWidth = 109;


            // The finish flag always keeps its 25-unit slot. SetRider hides it by colour instead
            // of deactivating it, so the columns after it never shift.
            finishedImage = UIRect.Create<UIImage>(layoutHolder.transform, "finishedImage");
            finishedImage.Sprite = Resources.Load<Sprite>(FinishFlagSprite);
            finishedImage.Size = finishedImage.NativeSize;
            var finishImageLayoutElement = finishedImage.AddComponent<LayoutElement>();
            finishImageLayoutElement.preferredWidth = 25;
            finishImageLayoutElement.minWidth = 25;

            teamLabel = LabelFactory.Create(layoutHolder.transform, 16, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.EnableAutoSizing = true;
            teamLabel.FontSizeMin = 12;
            teamLabel.FontSizeMax = 16;
            teamLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var teamLabelLayoutElement = teamLabel.AddComponent<LayoutElement>();
            // Team is the only flexible column and takes whatever width the fixed columns leave.
            teamLabelLayoutElement.flexibleWidth = 1;
            teamLabelLayoutElement.preferredHeight = 45;


            speedLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // The speed layout element is sized at the end of Initialize, after wKgLabel has been
            // moved in front of it.
            speedLabel.AddComponent<LayoutElement>();

            distanceTimeGapLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            distanceTimeGapLabel.name = nameof(distanceTimeGapLabel);
            distanceTimeGapLabel.Color = Colors.White;
            distanceTimeGapLabel.Alignment = TextAnchor.MiddleRight;
            var distanceTimeGapLabelLayoutElement = distanceTimeGapLabel.AddComponent<LayoutElement>();
            distanceTimeGapLabelLayoutElement.preferredWidth = 160;
            distanceTimeGapLabelLayoutElement.minWidth = 160;
            distanceTimeGapLabelLayoutElement.preferredHeight = 45;

            wKgLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            wKgLabel.name = nameof(wKgLabel);
            wKgLabel.Color = Colors.White;
            wKgLabel.Alignment = TextAnchor.MiddleRight;
            var wKgLabelLayoutElement = wKgLabel.AddComponent<LayoutElement>();
            wKgLabelLayoutElement.preferredWidth = 114;
            wKgLabelLayoutElement.minWidth = 114;
            wKgLabelLayoutElement.preferredHeight = 45;
            // wKgLabel is created after speed and gap, then moved to sibling index 6, ahead of
            // speedLabel. The order becomes team, W/kg, speed, gap, which matches the header.
            wKgLabel.transform.SetSiblingIndex(6);

            var speedLabelLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLabelLayoutElement.preferredWidth = 114;
            speedLabelLayoutElement.minWidth = 114;
            speedLabelLayoutElement.preferredHeight = 45;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Leaves 25 units free on the right, the same right margin the header view keeps for
            // its titles.
            layoutHolder.Size = new Vector2(Size.x - 25, Size.y);
            frame.Size = Size;
            // Each layout pass starts a coroutine that places the flag one frame later.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            // Waiting one frame lets the horizontal layout group size countryHolder before the
            // flag is laid out inside it.
            yield return null;
            flagImage.Layout(left: 0.5f, right: 0.5f, bottom: 0.5f, top: 0.5f);
        }

        /// <summary>
        /// Hides columns as the screen scale grows. At 1 all columns show; at 1.1 team goes; at 1.2
        /// and 1.3 speed goes too; at 1.4 and 1.5 W/kg also goes. Any other scale matches no case
        /// and leaves the columns as they were.
        /// </summary>
        private void SetActiveColumns(float screenScale)
        {
            switch (screenScale)
            {
                case 1f:
                    teamLabel.Active = true;
                    speedLabel.Active = true;
                    wKgLabel.Active = true;
                    break;
                case 1.1f:
                    teamLabel.Active = false;
                    speedLabel.Active = true;
                    wKgLabel.Active = true;
                    break;
                case 1.2f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    wKgLabel.Active = true;
                    break;
                case 1.3f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    wKgLabel.Active = true;
                    break;
                case 1.4f:
                case 1.5f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    wKgLabel.Active = false;
                    break;
            }
        }

        public void SetRider(IRouteRider rider, int order, UnitSystem unitSystem, string avatarUrl, Color riderColor, string riderName, string countryCode, string teamName, double wKg, double speed, bool isLeader, double leaderRouteDistance, double routeDistance, double leaderFinishTime, double finishTime, bool followedRider, bool onlineRace, float screenScale)
        {
            SetActiveColumns(screenScale);

            // A null or empty country code hides the flag.
            flagImage.Active = !string.IsNullOrEmpty(countryCode);
            flagImage.CountryCode = countryCode;

            // Outside online races the rank column shows a blank.
            orderLabel.Text = onlineRace ? $"{order}." : " ";

            // Even ranks get the lighter background and odd ranks the darker one. If there is no
            // rank function, every rank is 0 and every row is light.
            BackgroundColor = order % 2 == 0 ? LightBackground : DarkBackground;

            // A clear colour hides the finish flag for riders whose finish time is still
            // double.MinValue.
            finishedImage.Color = finishTime > double.MinValue ? Colors.White : Colors.Clear;

            // Ghosts get a ghost icon with the rider colour as border. Strava efforts get an
            // effort icon with no border and the rider's short name. Every other rider gets the
            // avatar image loaded from the URL.
            switch (rider)
            {
                case GhostRider _:
                    avatar.SetResourceIcon(AvatarView.IconType.Ghost);
                    avatar.BorderColor = riderColor;
                    avatar.BorderWidth = 2;
                    nameLabel.Text = riderName;
                    break;
                case StravaRider stravaRider:
                    switch (stravaRider.EffortType)
                    {
                        case EffortType.Kom:
                            avatar.SetResourceIcon(AvatarView.IconType.StravaKom);
                            break;
                        case EffortType.Qom:
                            avatar.SetResourceIcon(AvatarView.IconType.StravaQom);
                            break;
                        case EffortType.Pr:
                            avatar.SetResourceIcon(AvatarView.IconType.StravaPr);
                            break;
                    }
                    avatar.BorderColor = Color.clear;
                    avatar.BorderWidth = 0;
                    nameLabel.Text = rider.NameShort;
                    break;
                default:
                    avatar.Url = avatarUrl;
                    avatar.BorderColor = riderColor;
                    avatar.BorderWidth = AvatarBorderWidth;
                    nameLabel.Text = riderName;
                    break;
            }


            teamLabel.Text = teamName;

            // Only the followed rider's row shows the frame, tinted in that rider's colour.
            frame.Active = followedRider;
            if (followedRider) frame.Color = riderColor;

            // Once the leader has finished, say at 3600 s, the leader's row shows that time. A
            // rider who finished at 3625 s shows + and 25 s. A rider still riding shows the
            // distance left to the leader, with no sign. Before anyone finishes, online races show
            // the leader's distance and a + gap for the others, and other sessions show each
            // rider's own distance.
            if (leaderFinishTime > double.MinValue)
            {
                if (isLeader)
                {
                    distanceTimeGapLabel.Text = TimeFormatter.Format(leaderFinishTime, TimeFormat.Style5);
                }
                else
                {
                    distanceTimeGapLabel.Text = finishTime > double.MinValue
                        ? "+" + TimeFormatter.Format(finishTime - leaderFinishTime, TimeFormat.Style13)
                        : Units.FormatDistance(leaderRouteDistance - routeDistance, unitSystem);
                }
            }
            else if (onlineRace)
            {
                distanceTimeGapLabel.Text = isLeader ? Units.FormatDistance(routeDistance, unitSystem) :
                    $"+{Units.FormatDistance(leaderRouteDistance - routeDistance, unitSystem)}";
            }
            else
            {
                distanceTimeGapLabel.Text = Units.FormatDistance(routeDistance, unitSystem);
            }

            // Missing W/kg or speed (double.MinValue) prints a dash.
            wKgLabel.Text = wKg > double.MinValue ? Units.FormatWkg(wKg) : "-";

            speedLabel.Text = speed > double.MinValue ? Units.FormatSpeed(speed, unitSystem) : "-";

            // Asks for a new layout pass, so LayoutChildren runs again for the changed content.
            NeedsLayoutChildren = true;
        }
    }
}
