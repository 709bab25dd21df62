/*
 * One row of the start list: an avatar with a group-ride leader badge, a name with an optional
 * team line and a gender icon, FTP and age, and a country flag. Initialize builds the children
 * once. SetData refills them each time the list view reuses the row, sizing the labels to their
 * text and requesting layout. LayoutChildren then places them, basing the FTP and age column on
 * the name's left edge. Selected only recolors the background.
 */
using PeldaRia.UI;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using Sydenor.Utils;
using UnityEngine;
using static Sydenor.I18n;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class RacersListItemView : UIListViewItem
    {
        /// <summary>
        /// Row height reported to the list view by RacersDataSource.GetItemHeight.
        /// </summary>
        public const int ViewHeight = 80;

        /// <summary>
        /// Cap on the name's width; with the 5 gap and the 15-wide gender icon after it, this stays
        /// within the 250 added for the FTP and age column.
        /// </summary>
        private const float NameLabelMaxWidth = 230;

        private const string MaleIconPath = "Images/Icons/gender-male";
        private const string FemaleIconPath = "Images/Icons/gender-female";
        private const string GroupRideLeaderIconPath = "Images/Icons/icon-leader-star";

        private UIView groupRideLeaderBackgroundView;
        private UIView groupRideLeaderIconBackground;
        private UIImage groupRideLeaderIcon;

        private AvatarView avatarView;

        private UILabel nameLabel;
        private UILabel teamNameLabel;
        private UILabel ftpLabel;
        private UILabel ageLabel;
        private CountryFlagImage flagImage;
        private UIImage genderImage;
        private bool selected;

        public EventRiderData Data { get; private set; }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                if (selected) {
                    // Shading alternates by the row's position among its siblings: selected rows
                    // use Blue or Blue25, others Clear or Black25.
                    BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Blue : Colors.Blue25;
                } else {
                    BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Clear : Colors.Black25;
                }
            }
        }

        public void SetData(EventRiderData data, int groupRideLeaderId, bool isExternal)
        {
            Data = data;

            // marking the leader in group ride
            var isLeader = data.UserId == groupRideLeaderId;
            groupRideLeaderBackgroundView.Active = isLeader;
            groupRideLeaderIconBackground.Active = isLeader;

            // avatar
            avatarView.Url = data.AvatarUrl;
            avatarView.BorderColor = ColorUtils.FromHex(data.JerseyColor);

            // set name
            nameLabel.Text = isExternal ? $"{Data.FirstName} {Data.LastName}" : data.Name;
            Vector2 nameLabelSize = nameLabel.GetTrimmedSize();
            nameLabel.Width = nameLabelSize.x;
            if (nameLabel.Width > NameLabelMaxWidth)
            {
                nameLabel.Width = NameLabelMaxWidth;
            }

            ftpLabel.Text = $"{Other.Get("startListFtp")} {data.Ftp}";
            ftpLabel.TrimSize();

            // An age of zero or less leaves the label empty.
            ageLabel.Text = data.Age > 0 ? $"{Other.Get("startListAge")} {data.Age}" : string.Empty;
            ageLabel.TrimSize();
            // The team line shows only for external events and is empty when the team name is
            // null; its active state also shifts the name label in LayoutChildren.
            teamNameLabel.Text = isExternal && data.TeamName != null ? data.TeamName.Trim() : string.Empty;
            nameLabelSize = teamNameLabel.GetTrimmedSize();
            teamNameLabel.Width = nameLabelSize.x;
            teamNameLabel.Active = isExternal;

            // set country
            flagImage.CountryCode = data.CountryCode;
            // Resizes the flag to its sprite's native size, replacing the 33 by 22 set in
            // Initialize.
            flagImage.SetNativeSize();

            NeedsLayoutChildren = true;

            //Gender
            genderImage.Sprite =  Resources.Load<Sprite>(data.Gender == Sydenor.Backend.User.UserGender.Male ? MaleIconPath : FemaleIconPath);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // group ride leader indicator

            groupRideLeaderBackgroundView = UIRect.Create<UIView>(transform);
            groupRideLeaderBackgroundView.Size = new Vector2(36f, 36f);
            groupRideLeaderBackgroundView.SetCornerRadius(18f);
            groupRideLeaderBackgroundView.BackgroundColor = Colors.Black;

            avatarView = UIRect.Create<AvatarView>(transform);
            avatarView.BorderWidth = 2f;
            avatarView.Size = new Vector2(32f, 32f);

            // Parented to the avatar, so the badge moves with it and is laid out against its
            // corner.
            groupRideLeaderIconBackground = UIRect.Create<UIView>(avatarView.transform);
            groupRideLeaderIconBackground.Size = new Vector2(16f, 16f);
            groupRideLeaderIconBackground.SetCornerRadius(8f);
            groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

            groupRideLeaderIcon = UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform);
            groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIconPath);
            groupRideLeaderIcon.Size = new Vector2(12f, 12f);

            var textColor = Colors.White;

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.Color = textColor;
            nameLabel.Size = new Vector2(125, 22);

            teamNameLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            // Zero width until SetData sizes it to the team name.
            teamNameLabel.Size = new Vector2(0, 15);
            teamNameLabel.name = "teamNameLabel";

            ftpLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            ftpLabel.name = "ftpLabel";
            ftpLabel.Alignment = TextAnchor.MiddleLeft;
            ftpLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            ftpLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ftpLabel.Color = textColor;

            ageLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            ageLabel.name = "ageLabel";
            ageLabel.Alignment = TextAnchor.MiddleLeft;
            ageLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            ageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ageLabel.Color = textColor;

            flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(33f, 22f);

            genderImage = UIRect.Create<UIImage>(transform, "genderImage");
            genderImage.Size = new Vector2(15f, 15f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            groupRideLeaderBackgroundView.Layout(0, .5f, 0, .5f, 8f, 0, 0, 0);

            avatarView.Layout(0, .5f, 0, .5f, 10f, 0, 0, 0);
            groupRideLeaderIconBackground.Layout(1, 0, .5f, .5f, 0, 5f, 5f, 0);
            groupRideLeaderIcon.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

            // With the team line shown, the name is raised by 17 so the team label fits below it;
            // e.g. an avatar at 10 with width 32 puts the name at 52.
            nameLabel.Layout(0, .5f, 0, .5f, avatarView.Left + avatarView.Width + 10f, 0, 0, teamNameLabel.Active ? 17f : 0 );
            teamNameLabel.Layout(0, .5f, 0, .5f, nameLabel.Left, 17f, 0, 0);

            // FTP sits above the middle and age below it, both 260 past the name's left edge. With
            // the name at 52 that is 312, clear of a 230-wide name, the 5 gap and the 15-wide
            // gender icon ending at 302.
            ftpLabel.Layout(0, .5f, 0, .5f, 10f + teamNameLabel.Left + 250f, 21f, 0, 0);
            ageLabel.Layout(0, .5f, 0, .5f, 10f + teamNameLabel.Left + 250f, 0, 0, 21f);

            flagImage.Layout(1, .5f, 1, .5f, 0, 0, 15f, 0);

            // Placed last because it follows the name's final position and width.
            genderImage.CenterY = nameLabel.CenterY;
            genderImage.Left = nameLabel.Right + 5;
        }
    }
}
