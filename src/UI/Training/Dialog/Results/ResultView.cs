/*
 * One row of a results table, showing a position label, a bordered avatar and the user's name,
 * with the time stacked above the gap to the leader on the right. Initialize builds the labels at
 * fixed sizes. Set fills them for one result, and LayoutChildren places them within the fixed 368
 * by 44 row.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultView : UIView
    {
        private const int width = 368;
        private const int height = 44;
    
        private UILabel positionLabel;
        private AvatarView avatar;
        private UILabel userNameLabel;
        private UILabel userTimeLabel;
        private UILabel userTimeDiffLabel;
    
        protected override void Initialize()
        {
            base.Initialize();
    
            Size = new Vector2(width, height);
    
            positionLabel = LabelFactory.Create(transform, 19, Fonts.DriveMonoExtraBold);
            positionLabel.Size = new Vector2(55, height);
            positionLabel.name = "positionLabel";
    
            avatar = UIRect.Create<AvatarView>(transform);
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(28, 28);
            
            userNameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            userNameLabel.Size = new Vector2(145, height);
            userNameLabel.Alignment = TextAnchor.MiddleLeft;
            userNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            userNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            userNameLabel.name = "userNameLabel";

            userTimeLabel = LabelFactory.Create(transform, 19, Fonts.DriveMonoExtraBold);
            userTimeLabel.Size = new Vector2(108, 25);
            userTimeLabel.Alignment = TextAnchor.LowerRight;
            userTimeLabel.name = "userTimeLabel";
    
            userTimeDiffLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
            userTimeDiffLabel.Size = new Vector2(108, 20);
            userTimeDiffLabel.Alignment = TextAnchor.UpperRight;
            userTimeDiffLabel.name = "userTimeDiffLabel";
        }
    
        public void Set(Color backgroundColor, int position, Color userColor,
            string avatarUrl, string userName, double userTime, double timeDiff)
        {
            BackgroundColor = backgroundColor;
            // Positive positions read as "3.", while zero or negative ones show their absolute
            // value followed by "+", so -7 shows "7+".
            positionLabel.Text = $"{Mathf.Abs(position)}{(position > 0 ? '.' : '+')}";
    
            avatar.BorderColor = userColor;
            avatar.Url = avatarUrl;
    
            userNameLabel.Text = userName;
            userTimeLabel.Text = TimeFormatter.Format(userTime, TimeFormat.Style13);
            // First place has no gap to show, so the diff label is hidden. Any other position
            // shows it again, because the same row can be set more than once.
            if (position == 1)
            {
                userTimeDiffLabel.Active = false;
                return;
            }
    
            userTimeDiffLabel.Active = true;
            userTimeDiffLabel.Text = "+" + TimeFormatter.Format(timeDiff, TimeFormat.Style13);
        }
    
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
    
            positionLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            // The avatar sits right after the 55-wide position label.
            avatar.Layout(0, 0.5f, 0, 0.5f, positionLabel.Width, 0, 0, 0);
            // The fixed offset of 95 leaves room for the 55-wide position label and the 28-wide
            // avatar, with a small gap before the name.
            userNameLabel.Layout(0, 0.5f, 0, 0.5f, 95, 0, 0, 0);
            userTimeLabel.Layout(1, 0, 1, 0, 0, 0, 10, 0);
            // The diff label sits 25 below the top, directly under the 25-high time label, and
            // both are inset 10 from the right edge.
            userTimeDiffLabel.Layout(1, 0, 1, 0, 0, 25, 10, 0);
        }
    }
}
