/*
 * Lays out a main-level row of the career timeline, 1600 wide by default, filling it from the
 * right: a fold icon at the right edge, a date range to its left, the career points right-aligned
 * at a column edge, and the level name from x 120 up to the points. UpdateState sets visibility
 * from the stored completed, current, in-progress and next-level flags plus IsUnfolded.
 * GetPreferredCareerPointsViewRight reports where this row would put its points. Passing one value
 * to SetCareerPointsViewRight on several rows gives their points views the same right edge.
 */
using Sydenor.UI.Factories;
using UnityEngine;
using Sydenor.UI.Common;
using PeldaRia.UI;
using System;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
    public class CareerTimelineMainLevelView : BaseCareerTimelineLevelView
    {
        private const float ReferenceWidth = 1600;
        private const string UnfoldIconPath = "Images/Workouts/Icons/icon-unfold";

        public bool IsUnfolded { get; private set; }

        private UILabel levelNameLabel;
        private UILabel dateLabel;
        private UIImage unfoldIcon;

        /// <summary>
        /// Zero means no edge has been set, and the row falls back to its own preferred value.
        /// </summary>
        private float careerPointsViewRight;
        /// <summary>
        /// Measured once in Initialize, so the date column reserves the same minimum width even
        /// before a date is set.
        /// </summary>
        private float minDateLabelWidth;
        private bool isNextLevel;

        protected override void Initialize()
        {
            base.Initialize();
            Width = ReferenceWidth;

            levelNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            levelNameLabel.name = "levelNameLabel";
            levelNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            levelNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            levelNameLabel.Alignment = TextAnchor.MiddleLeft;
            levelNameLabel.Color = Colors.Workouts.White;
            levelNameLabel.Font = Fonts.Workouts.Roboto500;
            levelNameLabel.FontSize = 32;

            dateLabel = CreateValueLabel();
            dateLabel.Color = Colors.Workouts.White40;
            dateLabel.name = "dateLabel";
            // Must follow the date label's creation, since the measurement writes to and reads
            // that label.
            minDateLabelWidth = GetMinDateLabelWidth();

            unfoldIcon = UIRect.Create<UIImage>(transform);
            unfoldIcon.name = "unfoldIcon";
            unfoldIcon.Sprite = Resources.Load<Sprite>(UnfoldIconPath);
            unfoldIcon.Size = new Vector2(32, 32);

            // Applies the visibility rules before any SetState. With all flags false, the points,
            // date and fold icon start hidden.
            UpdateState();
        }

        public void SetUnfolded(bool unfolded)
        {
            IsUnfolded = unfolded;
            UpdateState();
        }

        public void SetState(bool completed, bool currentLevel, bool inProgress, bool nextLevel)
        {
            // isNextLevel is stored before the base SetState because that call runs this class's
            // UpdateState, which reads it.
            isNextLevel = nextLevel;
            SetState(completed, currentLevel, inProgress);
        }

        public void SetLevelName(string levelName)
        {
            levelNameLabel.Text = levelName;
            NeedsLayoutChildren = true;
        }

        public void SetDate(DateTime dateStartUtc, DateTime dateEndUtc)
        {
            dateLabel.Text = FormatDateRange(dateStartUtc, dateEndUtc);
            // Trimmed here so that GetPreferredCareerPointsViewRight sees the width of the new
            // text.
            dateLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public float GetPreferredCareerPointsViewRight()
        {
            float dateLabelWidth = Mathf.Max(dateLabel.Width, minDateLabelWidth);
            const float iconSpacing = 16;
            const float dateSpacing = 56;
            // Example: at width 1600 with a 32 icon and a 300-wide date, 1600 - 32 - 16 - 300 - 56
            // = 1196.
            return Width - unfoldIcon.Width - iconSpacing - dateLabelWidth - dateSpacing;
        }

        public void SetCareerPointsViewRight(float value)
        {
            // An unchanged value returns early, so pushing the same edge to many rows does not
            // trigger extra layouts.
            if (careerPointsViewRight == value) {
                return;
            }
            careerPointsViewRight = value;
            NeedsLayoutChildren = true;
        }

        protected override void UpdateState()
        {
            base.UpdateState();
            // While folded, the points show for completed, in-progress or next rows, and the date
            // and fold icon only for completed ones. Unfolding hides all of these and the bottom
            // separator.
            careerPointsView.Hidden = IsUnfolded || (!isCompleted && !isInProgress && !isNextLevel);
            dateLabel.Hidden = IsUnfolded || !isCompleted;
            unfoldIcon.Hidden = IsUnfolded || !isCompleted;
            bottomSeparatorView.Hidden = IsUnfolded;
            UpdateLevelNameColor();
        }

        protected override Color GetSeparatorColor()
        {
            return Colors.Workouts.White24;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            unfoldIcon.Right = Width;
            unfoldIcon.CenterY = Height / 2;

            dateLabel.Right = unfoldIcon.Left - 16;
            dateLabel.CenterY = Height / 2;

            careerPointsView.TrimSize();
            if (careerPointsViewRight == 0) {
                careerPointsView.Right = GetPreferredCareerPointsViewRight();
            } else {
                careerPointsView.Right = careerPointsViewRight;
            }

            careerPointsView.CenterY = Height / 2;

            const float levelNameMinLeft = 120;
            // The name may run to 16 short of the points view. Example: points left at 1100 allows
            // 1100 - 120 - 16 = 964.
            float levelNameWidthLimit = Mathf.Max(0, careerPointsView.Left - levelNameMinLeft - 16);
            levelNameLabel.TrimSize();
            levelNameLabel.Width = Mathf.Min(levelNameLabel.Width, levelNameWidthLimit);
            levelNameLabel.Left = levelNameMinLeft;
            levelNameLabel.CenterY = Height / 2;
        }

        private void UpdateLevelNameColor()
        {
            if (isCompleted || isCurrent) {
                levelNameLabel.Color = Colors.Workouts.White;
            } else {
                levelNameLabel.Color = Colors.Workouts.White40;
            }
        }

        private string FormatDateRange(System.DateTime dateStartUtc, System.DateTime dateEndUtc)
        {
            return FormatDate(dateStartUtc) + " - " + FormatDate(dateEndUtc);
        }

        /// <summary>
        /// Formats today's date as both ends of a range and measures the trimmed width, then
        /// restores the previous text. This gives a typical date-range width without needing real
        /// dates.
        /// </summary>
        private float GetMinDateLabelWidth()
        {
            string oldText = dateLabel.Text;
            DateTime now = DateTime.UtcNow;
            dateLabel.Text = FormatDateRange(now, now);
            float minWidth = dateLabel.GetTrimmedSize().x;
            dateLabel.Text = oldText;
            return minWidth;
        }
    }
}
