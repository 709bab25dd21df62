/*
 * Renders one splits-results row: rank, avatar, country flag, name, team, time or gap, and a frame
 * that highlights the followed rider. Initialize builds the child widgets once, inside a
 * horizontal layout group. LayoutChildren sizes that layout and the frame on every layout pass,
 * then repositions the flag one frame later. SetResult refills the row each time a recycled
 * instance is reused, so every field it sets must be written on every call.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListViewItem : UIListViewItem
    {
        /// <summary>
        /// The row background alternates by rank parity: even ranks get the lighter tint, odd ranks
        /// the darker one.
        /// </summary>
        private static readonly Color lightBackground = Colors.Black25;
        private static readonly Color darkBackground = Colors.Black50;
        private const string HighlightSprite = "Images/Backgrounds/frame";
        /// <summary>
        /// Width in pixels kept free at the right of the row. Example: a 600-wide row gets a
        /// 525-wide layout.
        /// </summary>
        private const int MarginRight = 75;
        /// <summary>
        /// Also used by the data source as the fixed row height and by several children as their
        /// preferred height.
        /// </summary>
        public const int ViewHeight = 45;
        
        private UIRect layoutRect;
        private UILabel rankLabel;
        private AvatarView avatarView;
        private UIRect countryHolder;
        private CountryFlagImage countryFlagImage;
        private UILabel teamLabel;
        private UILabel nameLabel;
        private UILabel timeGapLabel;
        private UIImage frame;

        protected override void Initialize()
        {
            base.Initialize();
            // Holds every visible column in order, left to right. The frame is a sibling on the
            // item itself, so the layout group does not position it and it can cover the whole
            // row.
            layoutRect = UIRect.Create<UIRect>(transform, "layoutRect");
            HorizontalLayoutGroup horizontalLayoutGroup = layoutRect.AddComponent<HorizontalLayoutGroup>();
            // Children keep their own widths. Only the team label has a flexible width, so it
            // absorbs the leftover space.
            horizontalLayoutGroup.childForceExpandHeight = false;
            horizontalLayoutGroup.childForceExpandWidth = false;
            horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            horizontalLayoutGroup.spacing = 10;

            // Created after layoutRect, so Unity UI draws it on top of the row's contents.
            frame = UIRect.Create<UIImage>(transform, "frame");
            frame.Sprite = Resources.Load<Sprite>(HighlightSprite);
            // Hidden until SetResult marks the row as the followed rider.
            frame.Active = false;
            frame.ImageType = Image.Type.Sliced;

            rankLabel = LabelFactory.Create(layoutRect.transform, 19, Fonts.DriveMonoExtraBold);
            rankLabel.name = nameof(rankLabel);
            rankLabel.Color = Colors.White;
            rankLabel.Alignment = TextAnchor.MiddleCenter;
            LayoutElement rankLabelLayoutElement = rankLabel.AddComponent<LayoutElement>();
            rankLabelLayoutElement.preferredWidth = 45;
            rankLabelLayoutElement.minWidth = 45;
            rankLabelLayoutElement.preferredHeight = ViewHeight;

            avatarView = UIRect.Create<AvatarView>(layoutRect.transform);
            avatarView.BorderWidth = 2;
            avatarView.Size = new Vector2(34, 34);
            LayoutElement avatarViewLayoutElement = avatarView.AddComponent<LayoutElement>();
            // Ties the layout size to the 34 by 34 avatar set just above.
            avatarViewLayoutElement.preferredWidth = avatarView.Width;
            avatarViewLayoutElement.minWidth = avatarView.Width;
            avatarViewLayoutElement.preferredHeight = avatarView.Height;

            // This fixed 39-pixel slot keeps columns aligned across rows, even when the flag
            // inside it is hidden.
            countryHolder = UIRect.Create<UIRect>(layoutRect.transform, nameof(countryHolder));
            LayoutElement countryHolderLayoutElement = countryHolder.AddComponent<LayoutElement>();
            countryHolderLayoutElement.preferredWidth = 39;
            countryHolderLayoutElement.minWidth = 39;
            countryHolderLayoutElement.preferredHeight = ViewHeight;

            countryFlagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform, nameof(countryFlagImage));
            countryFlagImage.Size = new Vector2(33, 22);
            
            nameLabel = LabelFactory.Create(layoutRect.transform, 16);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // Truncates overflowing lines so a long name cannot grow the row.
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            LayoutElement nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.flexibleWidth = 0;
            nameLabelLayoutElement.preferredWidth = 200;
            nameLabelLayoutElement.minWidth = 200;

            teamLabel = LabelFactory.Create(layoutRect.transform, 16);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            // The font shrinks from 16 down to 12 to fit long team names into the flexible column.
            teamLabel.EnableAutoSizing = true;
            teamLabel.FontSizeMax = 16;
            teamLabel.FontSizeMin = 12;
            LayoutElement teamLabelLayoutElement = teamLabel.AddComponent<LayoutElement>();
            teamLabelLayoutElement.flexibleWidth = 1;
            teamLabelLayoutElement.preferredHeight = 30;

            timeGapLabel = LabelFactory.Create(layoutRect.transform, 16, Fonts.DriveMonoExtraBold);
            timeGapLabel.name = nameof(timeGapLabel);
            timeGapLabel.Color = Colors.White;
            timeGapLabel.Alignment = TextAnchor.MiddleRight;
            LayoutElement timeGapLabelLayoutElement = timeGapLabel.AddComponent<LayoutElement>();
            timeGapLabelLayoutElement.preferredWidth = 170;
            timeGapLabelLayoutElement.minWidth = 170;
            timeGapLabelLayoutElement.preferredHeight = 30;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The layout spans the row minus the right margin. The frame spans the full row.
            layoutRect.Size = new Vector2(Size.x - MarginRight, Size.y);
            frame.Size = Size;
            // A new coroutine is started on every layout pass, deferring the flag's placement
            // until the next frame.
            StartCoroutine(LayoutInNextFrame());
        }

        private System.Collections.IEnumerator LayoutInNextFrame()
        {
            yield return null;
            // Places the flag within countryHolder after the layout pass has finished.
            countryFlagImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        public void SetResult(int rank, Color riderColor, string avatarUrl, string userName, string countryCode, 
            string teamName, double splitTime, double splitLeaderTime, bool followedRider)
        {
            countryFlagImage.CountryCode = countryCode;
            // The flag is hidden when no texture resolves for the country code. Its holder still
            // reserves the slot.
            countryFlagImage.Active = countryFlagImage.Texture != null;
            
            teamLabel.Text = teamName;
            
            // Example: rank 1 gets the darker background and rank 2 the lighter one.
            BackgroundColor = rank % 2 == 0 ? lightBackground : darkBackground;
            
            rankLabel.Text = $"{rank}.";
            avatarView.Url = avatarUrl;
            avatarView.BackgroundColor = riderColor;
            nameLabel.Text = userName;

            // The frame is tinted only when shown. A hidden frame keeps whatever colour it had
            // before.
            frame.Active = followedRider;
            if (followedRider)
            {
                frame.Color = riderColor;
            }
            
            // Uses exact equality. The leader's row shows its absolute time in Style5. Every other
            // row shows a plus sign followed by the difference in Style13. Example: a split time
            // of 125.4 against a leader time of 120.0 formats 5.4 seconds.
            if (splitTime == splitLeaderTime)
            {
                timeGapLabel.Text = TimeFormatter.Format(splitTime, TimeFormat.Style5);
            }
            else
            {
                timeGapLabel.Text = "+" + TimeFormatter.Format(splitTime - splitLeaderTime, TimeFormat.Style13);
            }
        }
    }
}
