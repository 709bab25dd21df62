/*
 * Draws one row of the split results grid: rank, avatar, short name and time. Set picks the
 * colours and background from the main-rider and leader flags, fills the labels, and then calls
 * AdjustSizes. AdjustSizes fits the time label to its text and gives the name label whatever width
 * remains. LayoutChildren then places the four children left to right, with the time label pinned
 * to the right edge.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultView : UIView
    {
        const int Spacing = 5;
        const int DefaultWidth = 311; 
        const int DeafultHeight = 29;
        const float DefaultCornerRadius = 12f;

        const string LeaderBackgroundPath = "Images/Backgrounds/bgSplitLeader";

        UILabel rankLabel;
        UILabel riderNameLabel;
        UILabel riderTimeLabel;
        AvatarView avatar;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(DefaultWidth, DeafultHeight);
			
            rankLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            rankLabel.name = "rankLabel";
            rankLabel.Color = Colors.White;
            rankLabel.EnableWordWrapping = false;
            rankLabel.OverflowMode = TextOverflowModes.Overflow;
            rankLabel.Size = new Vector2(41, 29);
		
            avatar = Create<AvatarView>(transform, "avatar");
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(22, 22);

            riderNameLabel = LabelFactory.Create(transform, 16);
            riderNameLabel.name = "riderNameLabel";
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Alignment = TextAnchor.MiddleLeft;
            riderNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
		
            riderTimeLabel = LabelFactory.Create(transform, null, 16, FontTypeFace.Monospaced);
            riderTimeLabel.name = "riderTimeLabel";
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        /// <summary>
        /// Times are in seconds. Leader rows show their absolute time, and every other row shows
        /// its gap to leaderTime.
        /// </summary>
        public void Set(int rank, Color riderColor, string riderAvatarUrl, string riderName, double riderTime, double leaderTime, bool mainRider = false, bool leader = false)
        {
            // The main rider takes priority: a row that is both main rider and leader is blue and
            // keeps rounded corners rather than the leader sprite.
            BackgroundColor = mainRider ? Colors.Blue : leader ? Colors.White : Colors.Black;
            if (leader && !mainRider)
            {
                BackgroundSprite = Resources.Load<Sprite>(LeaderBackgroundPath);
            }
            else
            {
                SetCornerRadius(DefaultCornerRadius);
            }

            // A negative rank is shown as its absolute value followed by "+", so -3 shows "3+". A
            // rank of 0 shows "0." and the next line hides the label, which is how unranked rows
            // appear.
            rankLabel.Text = rank >= 0 ? $"{rank}." : $"{rank *= -1}+";
            rankLabel.Active = rank != 0;
            riderNameLabel.Text = riderName;
            // Style12 formats the difference, so a rider at 125.4 s behind a leader at 120.0 s is
            // given 5.4 s.
            riderTimeLabel.Text = leader ? TimeFormatter.Format(riderTime, TimeFormat.Style1) : TimeFormatter.Format(riderTime - leaderTime, TimeFormat.Style12);

            avatar.Url = riderAvatarUrl;
            avatar.BorderColor = mainRider ? Colors.Blue : riderColor;
            avatar.BackgroundColor = mainRider ? Colors.Blue : riderColor;

            AdjustSizes();
        }

        /// <summary>
        /// This must run after the texts change, because the name width depends on the time label's
        /// trimmed width.
        /// </summary>
        void AdjustSizes()
        {
            riderTimeLabel.TrimSize();
            riderTimeLabel.Size += new Vector2(2, 2);
            
            // With the default width 311, a rank of 41, an avatar of 22 and a trimmed time of 60,
            // the name gets 311 - 15 - 41 - 22 - 60 = 173.
            riderNameLabel.Width = Width - Spacing * 3 - rankLabel.Width - avatar.Width - riderTimeLabel.Width;
            riderNameLabel.TrimHeight();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Each x offset adds up the widths of the children to its left, so the widths set in
        /// AdjustSizes decide the positions.
        /// </summary>
        protected override void LayoutChildren ()
        {
            base.LayoutChildren ();
            rankLabel.Layout(0, 0.5f, 0, 0.5f, Spacing, 0);
            avatar.Layout(0, 0.5f, 0, 0.5f, Spacing + rankLabel.Width, 0);
            riderNameLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + rankLabel.Width + avatar.Width + Spacing, 0);
            riderTimeLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, Spacing, 0);
        }
    }
}
